/*
 * Walks a design-time tree and appends an ErrorInfo to Tags for each problem it finds. It covers
 * directive checks on the root, data-context attribute errors on controls and their properties,
 * type checks of literal property values, and errors held by expression hosts such as bindings and
 * directives. Every node that reaches DefaultVisit gets the expression-host check before its
 * children are walked. Tags must be set before visiting, because nothing here creates the list.
 */
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.ErrorTagging;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils;
using ReflectionUtils = DotVVM.Framework.Utils.ReflectionUtils;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors
{
    public class DesignTimeTreeValidator: DesignTimeTreeVisitor
    {
        public bool? IsPageFile { get; set; }

        /// <summary>
        /// When true, bindings are re-checked with CheckErrors instead of reporting their stored
        /// Errors.
        /// </summary>
        public bool EvaluateBindings { get; set; }

        public List<ErrorInfo> Tags { get; set; }

        private DesignTimeControl currentControl;

        /// <summary>
        /// Does not call the base, so the children of a property value are not walked and the node
        /// gets no expression-host check.
        /// </summary>
        public override void VisitPropertyValue(DesignTimePropertyValue propertyValue)
        {
            // Only string values of a DesignTimePropertyDescriptorBase property that come from an
            // attribute with a value node are checked; errors are placed over the attribute
            // value's range.
            if(propertyValue.Value is string propertyValueText 
               && propertyValue.Property is DesignTimePropertyDescriptorBase property
               && propertyValue?.DothtmlNode?.As<DothtmlAttributeNode>()?.ValueNode?.ToTextRange() is TextRange textRange)
            {
                // Types whose special type maps to a reflected type are checked by conversion; all
                // other types fall to the enum check below.
                if (property.PropertyType.Symbol != null 
                    && ReflectionHelper.GetReflectedType(property.PropertyType.Symbol.SpecialType) is var type 
                    && type != null)
                {
                    try
                    {
                        // The converted value is discarded; only whether conversion succeeds
                        // matters. InvariantCulture treats the comma as a group separator, so for
                        // a double property "1,5" converts to 15 and gets the warning below, while
                        // for an int property it fails with FormatException.
                        Convert.ChangeType(propertyValueText, type, System.Globalization.CultureInfo.InvariantCulture);
                        if(ReflectionUtils.IsNumericType(type) && propertyValueText.Contains(','))
                        {
                            this.Tags.Add(new ErrorInfo(textRange, "Comma in numeric value act as thousands separator, not as decimal mark. Is this what you've intended?"));
                        }
                    }
                    catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                    {
                        // Values with a wrong format and values that overflow the type are both
                        // reported here.
                        if (string.IsNullOrEmpty(propertyValueText))
                        {
                            this.Tags.Add(new ErrorInfo(textRange, $"Empty value cannot be converted to expected type {type.FullName}"));
                        }
                        else
                        {
                            this.Tags.Add(new ErrorInfo(textRange, $"Value {propertyValueText} cannot be converted to expected type {type.FullName}"));
                        }
                    }
                }
                else
                {
                    if(property.PropertyType.Symbol != null && property.PropertyType.Symbol.TypeKind == TypeKind.Enum)
                    {
                        var members = property.PropertyType.Symbol.GetMembers().Select(m => m.Name);
                        // Flag combinations may use ',' or '|'; "Red | Blue" gives "Red " and "
                        // Blue", each trimmed and matched case-insensitively against member names.
                        // An empty value yields one empty item, which is reported as not
                        // contained.
                        var enums = propertyValueText.Split(new char[] { ',', '|' });
                        foreach(var e in enums)
                        {
                            if (!members.Any(m => m.Equals(e.Trim(), StringComparison.OrdinalIgnoreCase)))
                            {
                                this.Tags.Add(new ErrorInfo(textRange, $"Enum {property.PropertyType.Name} does not contain '{e.Trim()}'. "));
                            }
                        }
                        if (enums.Length > 1)
                        {
                            // Multiple values are accepted only when the enum has an attribute
                            // whose class is named FlagsAttribute; unknown names were already
                            // reported one by one above.
                            if(!property.PropertyType.Symbol.GetAttributes().Any(a => a.AttributeClass.Name == "FlagsAttribute"))
                            {
                                this.Tags.Add(new ErrorInfo(textRange, $"Enum {property.PropertyType.Name} does not allow multiple values."));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports attribute errors for the control itself and then for each of its metadata
        /// properties, all placed over the control's whole markup node, then descends.
        /// </summary>
        public override void VisitControl(DesignTimeControl designTimeControl)
        {
            this.currentControl = designTimeControl;
            this.AddAttributeErrorTags(designTimeControl.DothtmlNode, designTimeControl.Metadata.DataContextChangeAttributes,
                                       designTimeControl.Metadata.DataContextManipulationAttribute);
            designTimeControl.Metadata.AllProperties.ToList().ForEach(p => AddAttributeErrorTags(designTimeControl.DothtmlNode, p.DataContextChangeAttributes, p.DataContextManipulationAttribute, p.FullName));
            base.VisitControl(designTimeControl);
        }

        private void AddAttributeErrorTags(DothtmlNode node, DataContextChangeAttribute[] dataContextChangeAttributes, DataContextStackManipulationAttribute dataContextManipulationAttribute, string propertyName = null)
        {
            // Property-level messages get a prefix such as "Property: Name " so they can be told
            // from control-level ones on the same range.
            string prefix = propertyName != null ? $"Property: {propertyName} " : "";

            // At most one message is added here, however many DataContextChangeError entries the
            // array holds.
            if (dataContextChangeAttributes.OfType<DataContextChangeError>().Any())
            {
                this.Tags.Add(new ErrorInfo(node.ToTextRange(), prefix + "One of DataContextChangeAttributes could not be resolved,\n extension does not support custom attribute and attributes with type argumants."));
            }

            if(dataContextManipulationAttribute != null && dataContextManipulationAttribute.Is<DataContextStackManipulationError>())
            {
                this.Tags.Add(new ErrorInfo(node.ToTextRange(), prefix + "DataContextStackManipulation could not be resolved, extension does not support custom attributes and attributes with type argumants."));
            }

        }

        /// <summary>
        /// Checks directives grouped by name; the group's count tells CheckDirective whether the
        /// same directive appears more than once. Each returned message is placed over the
        /// directive's name token.
        /// </summary>
        public override void VisitView(DesignTimeTreeRoot designTimeTreeRoot)
        {
            foreach(var dir in designTimeTreeRoot.Directives)
            {
                foreach(var dirNode in dir.Value)
                {
                    var d = dirNode.CastTo<DesignTimeDirective>();
                    List<string> result = CommonCompletionLogic.CheckDirective(d, this.IsPageFile, dir.Value.Count > 1);
                    var range = new TextRange(d.DirectiveNode.NameNode.NameToken.StartPosition, d.DirectiveNode.NameNode.NameToken.Length);
                    result.ForEach(r => 
                        Tags.Add(new ErrorInfo(range, r))
                    );
                }
            }

            // DefaultVisit is called directly so the root also gets the expression-host check and
            // its children are walked.
            DefaultVisit(designTimeTreeRoot);
        }


        /// <summary>
        /// All base Visit methods end here, so this runs for every node except those handled by an
        /// override that skips the base.
        /// </summary>
        public override void DefaultVisit(DesignTimeTreeNode node)
        {
            this.CheckExpressionHosts(node);
            base.DefaultVisit(node);
        }

        private void CheckExpressionHosts(DesignTimeTreeNode node)
        {
            node.Is<IDothtmlExpressionHost>(host =>
            {
                foreach (var error in (host is DesignTimeBinding && this.EvaluateBindings) ? host.CastTo<DesignTimeBinding>().CheckErrors() : host.Errors)
                {
                    // Error ranges are shifted by the expression's start position to place them in
                    // the document.
                    var range = error.Range.Offset(host.ExpressionRange.StartPosition);
                    this.Tags.Add(new ErrorInfo(range, error.Message));
                }
            });
        }
    }
}
