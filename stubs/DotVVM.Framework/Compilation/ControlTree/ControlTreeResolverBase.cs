// Stand-in for DotVVM.Framework, written from this project's calls only.
using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Compilation.ControlTree.Resolved;
using DotVVM.Framework.Compilation.Directives;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Configuration;
using DotVVM.Framework.Controls;

namespace DotVVM.Framework.Compilation.ControlTree
{
    public interface IControlTreeResolver
    {
        IAbstractTreeRoot ResolveTree(DothtmlRootNode root, string fileName);
    }

    /// <summary>
    /// Turns a parsed markup file into the resolved control tree. The directives give the page class, the view model
    /// and the imports; then every element becomes a control (or an inner-element property of its parent control),
    /// every attribute a property value or binding, and every binding in text content a Literal's Text binding.
    /// The data context follows the DataContext bindings and the data context change attributes of controls and
    /// properties. Errors of single nodes are written to the markup nodes and resolution goes on.
    /// </summary>
    public abstract class ControlTreeResolverBase : IControlTreeResolver
    {
        protected readonly IControlResolver controlResolver;
        protected readonly IAbstractTreeBuilder treeBuilder;
        private readonly MarkupDirectiveCompilerPipelineBase directiveCompilerPipeline;
        private readonly DotvvmConfiguration configuration;

        protected ControlTreeResolverBase(IControlResolver controlResolver, IAbstractTreeBuilder treeBuilder, MarkupDirectiveCompilerPipelineBase directiveCompilerPipeline, DotvvmConfiguration configuration)
        {
            this.controlResolver = controlResolver;
            this.treeBuilder = treeBuilder;
            this.directiveCompilerPipeline = directiveCompilerPipeline;
            this.configuration = configuration;
        }

        public virtual IAbstractTreeRoot ResolveTree(DothtmlRootNode root, string fileName)
        {
            var page = directiveCompilerPipeline.Compile(root, fileName);
            if (page.ViewModelType == null && !root.Directives.Any(d => d.NameNode != null && string.Equals(d.Name, "viewModel", StringComparison.OrdinalIgnoreCase)))
                root.AddError("The @viewModel directive is missing.");

            var masterPage = ResolveMasterPage(fileName, page.MasterPageDirective);
            var controlType = CreateControlType(page.BaseType, fileName);
            var viewMetadata = controlType == null ? null : controlResolver.ResolveControl(controlType);

            var imports = (configuration?.Markup.ImportedNamespaces ?? Enumerable.Empty<NamespaceImport>()).Concat(page.Imports).ToList();
            var extensionParameters = page.InjectedServices.Cast<BindingExtensionParameter>().ToList();
            if (page.IsMarkupControl && page.BaseType != null)
                extensionParameters.Add(new CurrentMarkupControlExtensionParameter(page.BaseType));
            var dataContext = CreateDataContextTypeStack(page.ViewModelType, null, imports, extensionParameters);

            var view = treeBuilder.BuildTreeRoot(this, viewMetadata, root, dataContext, page.Directives, masterPage);
            ResolveControlContentImmediately(view, root.Content);
            return view;
        }

        protected abstract IControlType CreateControlType(ITypeDescriptor wrapperType, string virtualPath);

        protected abstract IDataContextStack CreateDataContextTypeStack(ITypeDescriptor viewModelType, IDataContextStack parentDataContextStack = null,
            IReadOnlyList<NamespaceImport> imports = null, IReadOnlyList<BindingExtensionParameter> extensionParameters = null, bool serverSideOnly = false);

        protected abstract object ConvertValue(string value, ITypeDescriptor propertyType);

        protected abstract IAbstractBinding CompileBinding(DothtmlBindingNode node, BindingParserOptions bindingOptions, IDataContextStack context, IPropertyDescriptor property);

        protected abstract IAbstractControlBuilderDescriptor ResolveMasterPage(string currentFile, IAbstractDirective masterPageDirective);

        /// <summary>Reports an error of one control; true = handled, resolution goes on.</summary>
        protected virtual bool LogError(Exception exception, DothtmlNode node) => false;

        /// <summary>
        /// The data context for the children of a control (property == null) or for a property's value: a stack
        /// manipulation attribute rebuilds the stack, data context change attributes (by Order) change the type.
        /// Null when an attribute gives no type.
        /// </summary>
        protected virtual IDataContextStack GetDataContextChange(IDataContextStack dataContext, IAbstractControl control, IPropertyDescriptor property)
        {
            var manipulation = property != null ? property.DataContextManipulationAttribute : control.Metadata?.DataContextManipulationAttribute;
            if (manipulation != null)
                return manipulation.ChangeStackForChildren(dataContext, control, property, (parent, type) => CreateDataContextTypeStack(type, parent));

            var attributes = property != null ? property.DataContextChangeAttributes : control.Metadata?.DataContextChangeAttributes;
            if (attributes == null || attributes.Length == 0)
                return dataContext;

            var type = dataContext?.DataContextType;
            foreach (var attribute in attributes.OrderBy(a => a.Order))
            {
                if (type == null) return null;
                type = attribute.GetChildDataContextType(type, dataContext, control, property);
            }
            return type == null ? null : CreateDataContextTypeStack(type, dataContext);
        }

        /// <summary>
        /// Resolves the markup content of a control: inner elements named after a property set that property, the rest
        /// goes to the default content property, or becomes child controls.
        /// </summary>
        protected virtual void ResolveControlContentImmediately(IAbstractControl control, List<DothtmlNode> content)
        {
            var metadata = control.Metadata;
            var dataContext = control.DataContextTypeStack;
            var rest = new List<DothtmlNode>();

            foreach (var node in content)
            {
                if (metadata != null && node is DothtmlElementNode element && string.IsNullOrEmpty(element.TagPrefix) && element.TagName != null
                    && controlResolver.FindProperty(metadata, element.TagName, MappingMode.InnerElement) is IPropertyDescriptor property)
                {
                    try
                    {
                        ProcessElementProperty(control, property, element.Content, element, dataContext);
                    }
                    catch (Exception ex) when (!(ex is OutOfMemoryException))
                    {
                        element.AddError(ex.Message);
                    }
                }
                else
                {
                    rest.Add(node);
                }
            }

            var significant = rest.Where(n => !IsWhiteSpaceOrComment(n)).ToList();
            if (metadata?.DefaultContentProperty is IPropertyDescriptor defaultProperty)
            {
                if (significant.Count > 0)
                {
                    try
                    {
                        ProcessElementProperty(control, defaultProperty, rest, null, dataContext);
                    }
                    catch (Exception ex) when (!(ex is OutOfMemoryException))
                    {
                        significant[0].AddError(ex.Message);
                    }
                }
            }
            else if (metadata == null || metadata.IsContentAllowed)
            {
                var childContext = GetDataContextChange(dataContext, control, null);
                foreach (var child in ProcessNodes(rest, childContext))
                    treeBuilder.AddChildControl(control, child);
            }
            else if (significant.Count > 0)
            {
                significant[0].AddError($"The control '{metadata.Type?.FullName}' does not allow content.");
            }
        }

        private void ProcessElementProperty(IAbstractControl control, IPropertyDescriptor property, List<DothtmlNode> content, DothtmlElementNode wrapperElement, IDataContextStack dataContext)
        {
            var propertyContext = GetDataContextChange(dataContext, control, property);
            var propertyType = property.PropertyType;
            IAbstractPropertySetter setter;

            if (propertyType != null && propertyType.IsAssignableTo(new ResolvedTypeDescriptor(typeof(ITemplate))))
            {
                setter = treeBuilder.BuildPropertyTemplate(property, ProcessNodes(content, propertyContext), wrapperElement);
            }
            else if (propertyType?.TryGetArrayElementOrIEnumerableType() is ITypeDescriptor elementType
                && elementType.IsAssignableTo(new ResolvedTypeDescriptor(typeof(DotvvmBindableObject))))
            {
                setter = treeBuilder.BuildPropertyControlCollection(property, ProcessNodes(content, propertyContext), wrapperElement);
            }
            else if (propertyType != null && propertyType.IsAssignableTo(new ResolvedTypeDescriptor(typeof(DotvvmBindableObject))))
            {
                var controls = ProcessNodes(content, propertyContext);
                if (controls.Count > 1)
                    (wrapperElement ?? content.First()).AddError($"The property '{property.Name}' can hold only one control.");
                setter = treeBuilder.BuildPropertyControl(property, controls.FirstOrDefault(), wrapperElement);
            }
            else
            {
                var binding = content.OfType<DothtmlBindingNode>().FirstOrDefault();
                if (binding != null && content.All(n => n == binding || IsWhiteSpaceOrComment(n)))
                {
                    setter = treeBuilder.BuildPropertyBinding(property, ProcessBinding(binding, propertyContext, property), null);
                }
                else
                {
                    var text = string.Concat(content.SelectMany(n => n.Tokens).Select(t => t.Text)).Trim();
                    setter = treeBuilder.BuildPropertyValue(property, ConvertValue(text, propertyType), (DothtmlNode)wrapperElement ?? content.FirstOrDefault());
                }
            }

            if (!treeBuilder.AddProperty(control, setter, out var error))
                ((DothtmlNode)wrapperElement ?? content.FirstOrDefault())?.AddError(error);
        }

        /// <summary>The controls made from a list of nodes; a node that fails is reported through LogError.</summary>
        private List<IAbstractControl> ProcessNodes(IEnumerable<DothtmlNode> nodes, IDataContextStack dataContext)
        {
            var result = new List<IAbstractControl>();
            foreach (var node in nodes)
            {
                try
                {
                    var control = ProcessNode(node, dataContext);
                    if (control != null) result.Add(control);
                }
                catch (Exception ex) when (!(ex is OutOfMemoryException))
                {
                    if (!LogError(ex, node)) throw;
                }
            }
            return result;
        }

        /// <summary>An element becomes a control, a binding in text a Literal; plain text and comments make no control.</summary>
        private IAbstractControl ProcessNode(DothtmlNode node, IDataContextStack dataContext)
        {
            switch (node)
            {
                case DothtmlElementNode element when !element.IsClosingTag:
                    return ProcessObjectElement(element, dataContext);
                case DothtmlBindingNode binding:
                    return ProcessTextBinding(binding, dataContext);
                // Plain text and HTML comments give no control in this stub, while DotVVM turns
                // them into RawLiteral controls, so its tree keeps that content.
                default:
                    return null;
            }
        }

        private IAbstractControl ProcessTextBinding(DothtmlBindingNode bindingNode, IDataContextStack dataContext)
        {
            var literalMetadata = controlResolver.ResolveControl(new ResolvedTypeDescriptor(typeof(Literal)));
            var textProperty = literalMetadata == null ? null : controlResolver.FindProperty(literalMetadata, nameof(Literal.Text));
            if (textProperty == null)
            {
                ProcessBinding(bindingNode, dataContext, null);
                return null;
            }

            var literal = treeBuilder.BuildControl(literalMetadata, bindingNode, dataContext);
            var setter = treeBuilder.BuildPropertyBinding(textProperty, ProcessBinding(bindingNode, dataContext, textProperty), null);
            if (!treeBuilder.AddProperty(literal, setter, out var error))
                bindingNode.AddError(error);
            return literal;
        }

        private IAbstractControl ProcessObjectElement(DothtmlElementNode element, IDataContextStack dataContext)
        {
            var metadata = controlResolver.ResolveControl(element.TagPrefix, element.TagName, out var activationParameters);
            if (metadata == null)
                throw new DotvvmCompilationException($"The control <{element.FullTagName}> was not found. Make sure that the tag prefix '{element.TagPrefix}' is registered in the markup configuration and that the control exists.");

            // DataContext="{...}" is evaluated in the parent's data context and gives the data context of the control itself
            var dataContextAttribute = element.Attributes.FirstOrDefault(a => a.AttributePrefix == null && string.Equals(a.AttributeName, nameof(DotvvmBindableObject.DataContext), StringComparison.OrdinalIgnoreCase));
            IAbstractPropertySetter dataContextSetter = null;
            if (dataContextAttribute?.ValueNode is DothtmlValueBindingNode dataContextValue && dataContextValue.BindingNode != null
                && controlResolver.FindProperty(metadata, nameof(DotvvmBindableObject.DataContext), MappingMode.Attribute) is IPropertyDescriptor dataContextProperty)
            {
                try
                {
                    var binding = ProcessBinding(dataContextValue.BindingNode, dataContext, dataContextProperty);
                    dataContextSetter = treeBuilder.BuildPropertyBinding(dataContextProperty, binding, dataContextAttribute);
                    dataContext = binding.ResultType == null ? null : CreateDataContextTypeStack(binding.ResultType, dataContext);
                }
                catch (Exception ex) when (!(ex is OutOfMemoryException))
                {
                    dataContextAttribute.AddError(ex.Message);
                    dataContextSetter = null;
                    dataContext = null;
                }
            }

            var control = treeBuilder.BuildControl(metadata, element, dataContext);
            control.ConstructorParameters = activationParameters;

            if (dataContextSetter != null && !treeBuilder.AddProperty(control, dataContextSetter, out var dataContextError))
                dataContextAttribute.AddError(dataContextError);

            foreach (var attribute in element.Attributes)
            {
                if (attribute == dataContextAttribute && dataContextSetter != null) continue;
                try
                {
                    ProcessAttribute(control, attribute, dataContext);
                }
                catch (Exception ex) when (!(ex is OutOfMemoryException))
                {
                    attribute.AddError(ex.Message);
                }
            }

            ResolveControlContentImmediately(control, element.Content);
            return control;
        }

        private void ProcessAttribute(IAbstractControl control, DothtmlAttributeNode attribute, IDataContextStack dataContext)
        {
            if (attribute.AttributeName == null) return;
            var name = string.IsNullOrEmpty(attribute.AttributePrefix) ? attribute.AttributeName : attribute.AttributePrefix + ":" + attribute.AttributeName;
            var property = controlResolver.FindProperty(control.Metadata, name, MappingMode.Attribute);
            if (property == null)
            {
                attribute.AddError($"The control '{control.Metadata?.Type?.FullName}' does not have a property '{name}'.");
                return;
            }

            IAbstractPropertySetter setter;
            if (attribute.ValueNode is DothtmlValueBindingNode valueBinding)
            {
                if (valueBinding.BindingNode == null) return;
                var propertyContext = GetDataContextChange(dataContext, control, property);
                setter = treeBuilder.BuildPropertyBinding(property, ProcessBinding(valueBinding.BindingNode, propertyContext, property), attribute);
            }
            else
            {
                var text = (attribute.ValueNode as DothtmlValueTextNode)?.Text;
                setter = treeBuilder.BuildPropertyValue(property, ConvertValue(text, property.PropertyType), attribute);
            }

            if (!treeBuilder.AddProperty(control, setter, out var error))
                attribute.AddError(error);
        }

        private IAbstractBinding ProcessBinding(DothtmlBindingNode node, IDataContextStack dataContext, IPropertyDescriptor property)
        {
            var options = controlResolver.ResolveBinding(node.NameNode == null ? null : node.Name);
            return CompileBinding(node, options, dataContext, property);
        }

        private static bool IsWhiteSpaceOrComment(DothtmlNode node)
            => node is DotHtmlCommentNode || (node is DothtmlLiteralNode literal && string.IsNullOrWhiteSpace(literal.Value));
    }
}
