/*
 * Builds IntelliSense completion lists for DotVVM markup: element names, attribute names and
 * attribute values. It takes the element, control or attribute at the cursor from the editor
 * context's syntax and design-time trees, then asks the control resolver for matching metadata.
 * GetElementNames and GetAttributeNames both use GetPropertyNames, filtered by a MappingMode flag
 * (inner element or attribute). Route parameter attributes and most attribute-value lists are
 * built only when the license facade reports licensed; enum and bool values are offered either
 * way.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.ControlTree.Resolved;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Controls;
using DotVVM.Framework.ResourceManagement;
using DotVVM.Framework.Routing;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.CodeAnalysis;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using TypeKind = Microsoft.CodeAnalysis.TypeKind;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion
{
    /// <summary>
    /// Exported through MEF as IHtmlCompletionLogic; the importing constructor receives the license
    /// facade.
    /// </summary>
    [Export(typeof(IHtmlCompletionLogic))]
    public class HtmlCompletionLogic : IHtmlCompletionLogic
    {
        /// <summary>
        /// Controls whether special attributes and the value lists beyond enum and bool are
        /// produced.
        /// </summary>
        private readonly ILicenseFacade licenseFacade;

        /// <summary>
        /// Shared empty result returned whenever no completion applies or resolution fails.
        /// </summary>
        private static readonly IEnumerable<CompletionInfo> emptyCompletion = Enumerable.Empty<CompletionInfo>();
        /// <summary>
        /// Fallback type used by FilterControlNames when it is given a null property type, so any
        /// DotvvmControl matches.
        /// </summary>
        private static readonly ITypeDescriptor defaultControlType = new ResolvedTypeDescriptor(typeof(DotvvmControl));

        [ImportingConstructor]
        public HtmlCompletionLogic(ILicenseFacade licenseFacade) => this.licenseFacade = licenseFacade;

        /// <summary>
        /// Decides what may be typed as a child at the cursor. It finds the enclosing element and
        /// design-time control, checks whether an unprefixed element names a property of that
        /// control, and then uses the default content property or IsContentAllowed to choose the
        /// allowed control types, adding inner-element property names where they apply.
        /// </summary>
        public IEnumerable<CompletionInfo> GetElementNames(DothtmlEditorContext context)
        {
            var element = context.GetCurrentElement();
            // The innermost design-time node at the element's start is the control that owns or is
            // that element.
            var containingIndependentControl = element == null ? null : context?.DesignTimeTree?.Root?.FindControl(element.StartPosition);

            // When the cursor is inside the element's own tag, that element is the one being
            // typed, so completions must describe its container instead.
            if (element != null && element.ContainsPosition(context.CursorPosition))
            {
                // If the owning node is the element itself, step up to its parent content node;
                // this becomes null when the parent is not a DesignTimeContentNode.
                if (containingIndependentControl?.DothtmlNode == element)
                    containingIndependentControl = containingIndependentControl.Parent as DesignTimeContentNode;
                element = element.ParentNode as DothtmlElementNode;
            }

            var allControls = context.ControlResolver.GetAllRegistredControls();
            if (containingIndependentControl is DesignTimeControl control && element != null)
            {
                // An unprefixed child of a control, such as a property element, is looked up as a
                // property of that control by its tag name.
                if (element != containingIndependentControl?.DothtmlNode && element.TagPrefix == null)
                {
                    var property = context.ControlResolver.FindProperty(control.Metadata, element.TagName);
                    if (property != null)
                    {                                              
                        var directProp = property as DesignTimePropertyControl;
                        var collProp = property as DesignTimePropertyControlCollection;

                        // A collection property yields its item type and a direct property its own
                        // type; if neither resolves, DotvvmControl is used. For example, a
                        // property typed as a list of GridViewColumn limits the offered controls
                        // to column controls.
                        ITypeDescriptor childType = (collProp != null
                                           ? collProp.Property.PropertyType.TryGetArrayElementOrIEnumerableType()
                                           : directProp?.Property?.PropertyType)
                                       ?? new ResolvedTypeDescriptor(typeof(DotvvmControl));

                        // Inside a property element only controls are offered, with no property
                        // names.
                        return FilterControlNames(allControls, childType);                                                   
                    }
                }

                // get properties
                var controlPropertyCompletions = GetPropertyNames(context, control.Metadata, MappingMode.InnerElement)
                    .Where(c => !control.HasProperty(c.PropertyDescriptor) ||
                                element.Content.OfType<DothtmlElementNode>().All(e => e.FullTagName != c.Text));

                // does the control have a default content property?
                if (control.Metadata.DefaultContentProperty is { } prop)
                {
                    // A collection default content property is reduced to its item type; otherwise
                    // the property type is used unchanged.
                    var propType = prop.PropertyType.TryGetArrayElementOrIEnumerableType() ?? prop.PropertyType;

                    // template properties accept any control
                    if (propType.FullName == typeof(ITemplate).FullName)
                    {
                        // Every registered control's tag names are offered, followed by the
                        // inner-element property names.
                        return allControls.SelectMany(GetControlCompletions).Concat(controlPropertyCompletions);
                    }
                    else
                        return FilterControlNames(allControls, propType).Concat(controlPropertyCompletions);
                }

                // no default content property, only DotvvmControls are allowed
                if (!control.Metadata.IsContentAllowed)
                {
                    // Content is not allowed, so only property elements can be written inside the
                    // control.
                    return controlPropertyCompletions;
                }
                else
                {
                    // Content is allowed without a default content property, so any DotvvmControl
                    // is accepted alongside the property elements.
                    return FilterControlNames(allControls, new ResolvedTypeDescriptor(typeof(DotvvmControl))).Concat(controlPropertyCompletions);
                }
            }
            else
            {
                // There is no enclosing design-time control or no parent element, so every
                // DotvvmControl-derived control is offered.
                return FilterControlNames(allControls, new ResolvedTypeDescriptor(typeof(DotvvmControl)));
            }
        }

        /// <summary>
        /// combineWithHtmlCompletions tells the caller whether plain HTML attribute completions
        /// should be merged in. It is true when there is no element or resolution fails, and
        /// otherwise follows the control's HasHtmlAttributesCollection. With throwException set,
        /// failures propagate instead of producing an empty result.
        /// </summary>
        public IEnumerable<CompletionInfo> GetAttributeNames(DothtmlEditorContext context, out bool combineWithHtmlCompletions, bool throwException = false)
        {
            var element = context.GetCurrentElement();
            if (element is null) { combineWithHtmlCompletions = true; return emptyCompletion; }

            try
            {
                var metadata = context.ControlResolver.ResolveControl(element.TagPrefix, element.TagName, out var _);
                // Case-insensitive, so an existing "class" also hides a "Class" candidate.
                var existingAttrbutes = new HashSet<string>(element.Attributes.Select(a => a.AttributeName), StringComparer.OrdinalIgnoreCase);
                combineWithHtmlCompletions = metadata.HasHtmlAttributesCollection;

                // Route parameter attributes are added only for licensed use.
                var specialAttributes = licenseFacade.IsLicensed ? GetSpecialAttributes(context, element, metadata) : Enumerable.Empty<string>();

                return GetPropertyNames(context, metadata, MappingMode.Attribute).Concat(specialAttributes.Select(s => new CompletionInfo(s)))
                    .Where(c => !existingAttrbutes.Contains(c.Text));
            }
            catch
            {
                // A bare throw keeps the original stack trace.
                if (throwException)
                    throw;
                combineWithHtmlCompletions = true;
                return emptyCompletion;
            }
        }

        /// <summary>
        /// Only RouteLink gets special attributes. The literal RouteName value selects a route, and
        /// its declared parameter names plus those parsed from its URL are deduplicated and
        /// prefixed. Example: URL "article/{id}/{title?}" yields "Param-id" and "Param-title".
        /// </summary>
        public IEnumerable<string> GetSpecialAttributes(DothtmlFileContext context, DothtmlElementNode elementNode, IControlResolverMetadata controlMetadata)
        {
            if (controlMetadata.Type.FullName == typeof(RouteLink).FullName)
            {
                // A RouteName written as a binding has no text value node, so routeName becomes
                // null.
                var routeName = (elementNode.Attributes.FirstOrDefault(a => a.AttributeName == "RouteName") is { } routeNameAttribute ? routeNameAttribute.ValueNode as DothtmlValueTextNode : null)?.Text;
                var route = context.Configuration.RouteTable.FirstOrDefault(r => r.RouteName == routeName);
                if (route != null)
                {
                    return route.ParameterNames.Concat(ExtractParameterNames(route.Url)).Distinct().Select(p => "Param-" + p);
                }
            }

            return Enumerable.Empty<string>();
        }

        private IEnumerable<string> ExtractParameterNames(string routeUrl)
        {
            // The capture stops at '?', ':' or '}', so "{id:int}" and "{id?}" both give "id".
            return Regex.Matches(routeUrl, @"\{([^?}:]+)")
                .OfType<Match>()
                .Select(m => m.Groups[1].Value);
        }

        /// <summary>
        /// The branch is chosen first by the property's type (enum, bool), then, for licensed use
        /// only, by the property's identity. allowedTagsNames is evaluated only in the TagName
        /// branch.
        /// </summary>
        public IEnumerable<CompletionInfo> GetAttributeValues(DothtmlEditorContext context, Func<IEnumerable<string>> allowedTagsNames)
        {
            var propInfo = GetPropertyByCursorPosition(context);
            if (propInfo == null)
            {
                return emptyCompletion;
            }

            // Unwrapping Nullable lets bool? and nullable enum properties get the same values as
            // their underlying types.
            var propType = UnwrapNullable(propInfo.PropertyType.Symbol);
            if (propType.TypeKind == TypeKind.Enum)
            {
                // list all possible enum values
                return propType.GetMembers().Where(m => m.Kind == SymbolKind.Field).Select(m => new CompletionInfo(m));
            }
            else if (propType.EqualTo(typeof(bool)))
            {
                // Fixed pair for boolean properties.
                return new[]
                {
                    new CompletionInfo("false"),
                    new CompletionInfo("true")
                };
            }
            else if (!licenseFacade.IsLicensed)
            {
                return emptyCompletion;
            }
            else if (propInfo.Name.EndsWith("TagName", StringComparison.OrdinalIgnoreCase))
            {
                // Matches any property whose name ends in "TagName", compared case-insensitively.
                return allowedTagsNames().Select(s => new CompletionInfo(s));
            }
            else if (propInfo.FullName == RequiredResource.NameProperty.FullName)
            {
                // One entry per registered resource; the description is "group" when the value is
                // null, otherwise the runtime type name of the resource.
                return context.Configuration.Resources.ListResources().Select(r => new CompletionInfo(r.Key)
                {
                    Description = r.Value is null ? "group" : $"{r.Value.GetType().Name}"
                });
            }
            else if (propInfo.FullName == RouteLink.RouteNameProperty.FullName)
            {
                // Each route name is described as its URL pattern followed by its virtual path.
                return context.Configuration.RouteTable.Select(r => new CompletionInfo(r.RouteName)
                {
                    Description = $"{r.Url} => {r.VirtualPath}"
                });
            }
            else if (propInfo.FullName == Content.ContentPlaceHolderIDProperty.FullName)
            {
                // Placeholder IDs are read from the master page named by the current file's
                // directive.
                return GetMasterPagePlaceholders(context).Select(m => new CompletionInfo(m));
            }
            else
            {
                return emptyCompletion;
            }
        }

        /// <summary>
        /// True only when the attribute at the cursor resolves to the "Attributes" property group
        /// declared on HtmlGenericControl, meaning it is a free-form HTML attribute.
        /// </summary>
        public bool IsCarretOnHtmlAttribute(DothtmlEditorContext context)
        {
            var propertyInfo = GetPropertyByCursorPosition(context);
            var attributeGroupProperty = propertyInfo?.As<DesignTimeGroupPropertyDescriptor>()?.PropertyGroup;

            return attributeGroupProperty?.Name == "Attributes" &&
                   attributeGroupProperty?.DeclaringType?.IsEqualTo(new ResolvedTypeDescriptor(typeof(HtmlGenericControl))) == true;
        }

        /// <summary>
        /// Takes the innermost design-time control at the cursor and the attribute whose span
        /// contains the cursor, with both ends inclusive, then resolves its full name as a
        /// property. Returns null when any of these steps finds nothing.
        /// </summary>
        private static DesignTimePropertyDescriptorBase GetPropertyByCursorPosition(DothtmlEditorContext context)
        {
            var control = context.DesignTimeTree.Root?.FindControl(context.CursorPosition)?.As<DesignTimeControl>();
            if (control == null)
            {
                return null;
            }

            var attribute = control.DothtmlNode.As<DothtmlElementNode>()
                ?.Attributes
                ?.FirstOrDefault(a => a.StartPosition <= context.CursorPosition && a.EndPosition >= context.CursorPosition);

            return attribute == null ? 
                null :
                context.ControlResolver.FindProperty(control.Metadata, attribute.GetFullName()).As<DesignTimePropertyDescriptorBase>();
        }

        private static IEnumerable<string> GetMasterPagePlaceholders(DothtmlFileContext context)
        {
            // The masterPage directive name is matched case-insensitively; its value is a path
            // relative to the project.
            var masterPagePath = context.SyntaxTree.Directives.FirstOrDefault(d => string.Equals(d.Name, "masterPage", StringComparison.OrdinalIgnoreCase))?.Value;
            // No placeholders are offered unless the context reports IsEverythingOk.
            if (masterPagePath == null || !context.IsEverythingOk)
            {
                return Enumerable.Empty<string>();
            }
                 
            // The directive path is combined with the project file's directory (or used alone if
            // there is none), and backslashes are turned into forward slashes. Example: a project
            // in C:\App with "Views/Site.dotmaster" gives "C:/App/Views/Site.dotmaster".
            var path = Path.Combine(context.RoslynProject.FilePath.Apply(Path.GetDirectoryName) ?? String.Empty, masterPagePath).Replace('\\', '/');
            var dotPrefix = context.Configuration.GetDotPrefix();
            // Keeps elements with the configured prefix named ContentPlaceHolder or
            // SpaContentPlaceholder, ignoring case, and takes their ID attributes; an ID that is
            // not literal text yields null.
            return TryGetFileNodes(context.ProcessedFilesCache, path)
                .OfType<DothtmlElementNode>()
                .Where(e => e.TagPrefix == dotPrefix && (e.TagName.Equals("ContentPlaceHolder", StringComparison.OrdinalIgnoreCase) || e.TagName.Equals("SpaContentPlaceholder", StringComparison.OrdinalIgnoreCase)))
                .SelectMany(e => e.Attributes)
                .Where(a => a.AttributeName.Equals("ID", StringComparison.OrdinalIgnoreCase))
                .Select(a => (a.ValueNode as DothtmlValueTextNode)?.Text);
        }

        /// <summary>
        /// Any exception from the cache gives an empty list, so a missing or unreadable master page
        /// produces no completions instead of an error.
        /// </summary>
        private static List<DothtmlNode> TryGetFileNodes(IProcessedFilesCache cache, string masterPagePath)
        {
            try
            {
                return cache.GetSyntaxTreeNodes(masterPagePath);
            }
            catch (Exception)
            {
                return new List<DothtmlNode>();
            }
        }

        /// <summary>
        /// Merges three sources: the control's own properties, attached properties and
        /// property-group prefixes, each filtered by the mapping mode. Priorities set here are 150
        /// for required properties, 2 for other own properties, 1 for prefixes and -1 for attached
        /// properties.
        /// </summary>
        private static IEnumerable<CompletionInfo> GetPropertyNames(DothtmlFileContext context, IControlResolverMetadata metadata, MappingMode mappingMode)
        {
            var propertyCompletion = metadata.AllProperties.Where(pd => pd.MarkupOptions.MappingMode.HasFlag(mappingMode))
                .Where(pd => NotBlacklisted(metadata, mappingMode, pd))
                .OfType<DesignTimePropertyDescriptor>().Select(pd => new CompletionInfo(pd.Name) {
                    Description = CreatePropertyDescription(pd),
                    Priority = pd.MarkupOptions?.Required ?? false ? 150 : 2,
                    PropertyDescriptor = pd
                });

            // An attached property uses its short name when its declaring type is assignable from
            // the control's type, and its full name otherwise.
            var attachedPropertyCompletion = context.ControlResolver.GetAllAttachedProperties()
                .Where(a => a.MarkupOptions.MappingMode.HasFlag(mappingMode))
                .Select(pd => new CompletionInfo(pd.DeclaringType.IsAssignableFrom(metadata.Type) ? pd.Name : pd.FullName)
                {
                    Description = CreatePropertyDescription(pd),
                    Priority = -1,
                    PropertyDescriptor = pd
                });

            // Prefixes skip value marks so the user can keep typing the group member's name after
            // the prefix.
            var prefixes = metadata.PropertyGroups.Where(pg => pg.PropertyGroup.MarkupOptions.MappingMode.HasFlag(mappingMode))
                .Where(pg => !string.IsNullOrEmpty(pg.Prefix))
                .Select(pg => new CompletionInfo(pg.Prefix) {
                    Priority = 1,
                    AppendValueMarks = false
                });

            return propertyCompletion.Concat(attachedPropertyCompletion)
                .Concat(prefixes);
        }

        /// <summary>
        /// The summary comment and the type display string are joined by a newline, and whichever
        /// of them is null is left out.
        /// </summary>
        private static string CreatePropertyDescription(DesignTimePropertyDescriptor descriptor)
        {
            var summaryComment = descriptor.GetRepresentativeSymbol()?.GetSummaryComment();
            var type = descriptor.PropertyType?.Symbol?.ToDisplayString();

            return string.Join("\n", new[] {summaryComment, type}.Where(t => t != null));
        }

        /// <summary>
        /// Hides InnerText on every control type except HtmlGenericControl itself (compared by type
        /// name), and hides DataContext on types assignable to GridViewColumn.
        /// </summary>
        private static bool NotBlacklisted(IControlResolverMetadata metadata, MappingMode mappingMode, IPropertyDescriptor p) =>
                (metadata.Type.Name == (nameof(HtmlGenericControl)) || p.FullName != HtmlGenericControl.InnerTextProperty.FullName) &&
                (!metadata.Type.IsAssignableTo(new ResolvedTypeDescriptor(typeof(GridViewColumn))) || p.FullName != DotvvmBindableObject.DataContextProperty.FullName);

        /// <summary>
        /// Keeps controls whose type is assignable to the requested type, defaulting to
        /// DotvvmControl when that type is null.
        /// </summary>
        private static IEnumerable<CompletionInfo> FilterControlNames(IEnumerable<DesignTimeControlMetadata> allControls, ITypeDescriptor propertyType)
        {
            return allControls.Where(c => c.Type.IsAssignableTo(propertyType ?? defaultControlType)).SelectMany(GetControlCompletions);
        }

        /// <summary>
        /// A control with several full tag names produces one completion per name; the symbol is
        /// attached only when the type is a design-time descriptor.
        /// </summary>
        private static IEnumerable<CompletionInfo> GetControlCompletions(DesignTimeControlMetadata control)
        {
            return control.FullTagNames.Select(n => new CompletionInfo(((control.Type as DesignTimeTypeDescriptor)?.Symbol), n));
        }

        private ITypeSymbol UnwrapNullable(ITypeSymbol type)
        {
            var namedType = type.As<INamedTypeSymbol>();
            // Nullable is recognised by its name and the name of its containing namespace, and the
            // first named type argument is returned.
            if (namedType?.Name == "Nullable" && namedType?.ContainingNamespace?.Name == "System")
            {
                return namedType.TypeArguments.OfType<INamedTypeSymbol>().FirstOrDefault();
            }
            return type;
        }

        /// <summary>
        /// One completion item: the text to insert, plus an optional symbol, description, priority
        /// and property descriptor.
        /// </summary>
        public class CompletionInfo
        {
            public CompletionInfo(string text)
            {
                Text = text;
            }

            public CompletionInfo(ISymbol symbol, string text = null)
            {
                Symbol = symbol;
                // Without explicit text, the symbol's name is used.
                Text = text ?? symbol.Name;
            }

            public string Text { get; set; }

            /// <summary>
            /// Defaults to true; GetPropertyNames clears it only for property-group prefixes.
            /// </summary>
            public bool AppendValueMarks { get; set; } = true;

            public ISymbol Symbol { get; set; }

            public string Description { get; set; }

            public int Priority { get; set; } 

            public DesignTimePropertyDescriptor PropertyDescriptor { get; set; }

            public string GetDescription()
            {
                // An explicit description takes precedence over the symbol's summary comment.
                return Description ?? Symbol?.GetSummaryComment();
            }

            public override string ToString()
            {
                return $"{Text} ({GetDescription()}) : {Symbol}";
            }
        }
    }
}
