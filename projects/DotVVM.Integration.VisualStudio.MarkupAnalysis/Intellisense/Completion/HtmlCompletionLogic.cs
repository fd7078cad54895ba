/*
 * Produces IntelliSense completion items for DotVVM markup: element names, attribute names and
 * attribute values, worked out from the editor context's design-time tree, control resolver and
 * configuration. Element completion climbs from the element at the cursor to the design-time
 * control that encloses it, then offers child controls filtered by the expected content or
 * property type, plus the names of inner-element properties. Attribute completion resolves the
 * element's control metadata and merges its properties, attached properties, property-group
 * prefixes and route parameter attributes, dropping names already written. Value completion finds
 * the property under the cursor and offers enum members or booleans; further value lists and route
 * attributes depend on `ILicenseFacade.IsLicensed`.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.Binding;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.ControlTree.Resolved;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion
{
    /// <summary>
    /// Exported through MEF under `IHtmlCompletionLogic`, so the host composes it and supplies the
    /// license facade through the importing constructor.
    /// </summary>
    [Export(typeof(IHtmlCompletionLogic))]
    public class HtmlCompletionLogic : IHtmlCompletionLogic
    {
        /// <summary>
        /// One shared empty sequence, returned on every path that has nothing to offer.
        /// </summary>
        private static readonly IEnumerable<CompletionInfo> emptyCompletion = Enumerable.Empty<CompletionInfo>();

        /// <summary>
        /// Fallback used by `FilterControlNames` when it is given a null property type.
        /// </summary>
        private static readonly ITypeDescriptor defaultControlType = new ResolvedTypeDescriptor(typeof(DotvvmControl));
        private readonly ILicenseFacade licenseFacade;

        [ImportingConstructor]
        public HtmlCompletionLogic(ILicenseFacade licenseFacade)
        {
            this.licenseFacade = licenseFacade;
        }


        /// <summary>
        /// Chooses which controls may stand at the cursor from the control that encloses it: the
        /// type of a property element, the default content property, plain content, or properties
        /// only.
        /// </summary>
        public async Task<IEnumerable<CompletionInfo>> GetElementNamesAsync(DothtmlEditorContext context)
        {
            var element = context.GetCurrentElement();
            // The design-time control is looked up at the element's start position; it is null
            // when there is no element, no context or no design-time tree, and then nothing is
            // offered.
            var control = element == null ? null : (context?.DesignTimeTree != null ? await context.DesignTimeTree.GetRootAsync() : null)?.FindControl(element.StartPosition);
            if (control == null)
            {
                return emptyCompletion;
            }

            // When the cursor lies inside the current element, completions describe what may
            // replace that element. Both the element and, if it is the control's own node, the
            // control move up one level. The cast can leave `control` null, which drops to the
            // unfiltered fallback at the end.
            if (element != null && element.ContainsPosition(context.CursorPosition))
            {
                if (control.DothtmlNode == element)
                {
                    control = control.Parent as DesignTimeContentNode;
                }
                element = element.ParentNode as DothtmlElementNode; // move up in the tree
            }

            var controls = context.ControlResolver.GetAllRegistredControls();
            // Property-aware filtering is done only for a real design-time control with a known
            // element; any other case offers every control assignable to `DotvvmControl`.
            if (control is DesignTimeControl c && element != null)
            {
                // complex property assignment
                if (element != c.DothtmlNode && element.TagPrefix == null)
                {
                    // An unprefixed tag nested inside the control is read as a property element,
                    // such as `<Columns>` inside a grid. Its property type decides which children
                    // fit.
                    var property = context.ControlResolver.FindProperty(c.Metadata, element.TagName, MappingMode.Both);
                    if (property != null)
                    {
                        ITypeDescriptor? childType = null;
                        if (property is DesignTimePropertyControl propControl)
                        {
                            childType = propControl.Property?.PropertyType;
                        }
                        else if (property is DesignTimePropertyControlCollection collection)
                        {
                            // Collection properties expect their item type, for example
                            // `List<GridViewColumn>` yields `GridViewColumn`.
                            childType = collection.Property.PropertyType.TryGetArrayElementOrIEnumerableType();
                        }
                        else if (property is DesignTimePropertyDescriptor desc)
                        {
                            childType = desc.PropertyType.TryGetArrayElementOrIEnumerableType();
                        }

                        // Without a resolvable type, any control is allowed.
                        if (childType == null)
                        {
                            childType = new ResolvedTypeDescriptor(typeof(DotvvmControl));
                        }

                        return FilterControlNames(controls, childType);
                    }
                }

                // A property name is hidden only when the control already has that property set
                // and a child element with exactly that tag name also exists.
                var properties = GetPropertyNames(context, c.Metadata, MappingMode.InnerElement)
                    .Where(p => !c.HasProperty(p.PropertyDescriptor) ||
                                element.Content.OfType<DothtmlElementNode>().All(e => e.FullTagName != p.Text));
                // default content
                if (c.Metadata.DefaultContentProperty is { } defaultContentProperty)
                {
                    // A collection-typed default content property contributes its item type;
                    // otherwise the property type itself is used.
                    var defaultContentPropertyType = defaultContentProperty.PropertyType.TryGetArrayElementOrIEnumerableType()
                        ?? defaultContentProperty.PropertyType;
                    // Template content accepts any control, so the control list is not filtered.
                    // Types are compared by full name because design-time descriptors are not
                    // runtime types.
                    if (defaultContentPropertyType.FullName == typeof(ITemplate).FullName)
                    {
                        return controls.SelectMany(GetControlCompletions).Concat(properties);
                    }

                    // not an ITemplate
                    return FilterControlNames(controls, defaultContentPropertyType).Concat(properties);
                }

                // Controls that forbid content still accept their inner-element properties.
                if (!c.Metadata.IsContentAllowed)
                {
                    return properties;
                }

                var resolvedType = new ResolvedTypeDescriptor(typeof(DotvvmControl));
                return FilterControlNames(controls, resolvedType).Concat(properties);
            }

            var defaultType = new ResolvedTypeDescriptor(typeof(DotvvmControl));
            return FilterControlNames(controls, defaultType);
        }

        /// <summary>
        /// Reports through `combineWithHtmlCompletions` whether the caller should also show
        /// ordinary HTML attributes. That is true for unknown elements, failures, and controls that
        /// carry an HTML attributes collection.
        /// </summary>
        public IEnumerable<CompletionInfo> GetAttributeNames(DothtmlEditorContext context, out bool combineWithHtmlCompletions, bool throwException = false)
        {
            var control = context.GetCurrentElement();

            if (control != null)
            {
                try
                {
                    // Null metadata means the tag is not a known control, so only HTML attribute
                    // completions apply.
                    var metadata = context.ControlResolver.ResolveControl(control.TagPrefix, control.TagName, out _);
                    if (metadata == null)
                    {
                        combineWithHtmlCompletions = true;
                        return emptyCompletion;
                    }

                    // Names already written are dropped case-insensitively; for example, an
                    // existing `text` attribute hides the `Text` property.
                    var existingAttrbutes = new HashSet<string>(control.Attributes.Select(a => a.AttributeName), StringComparer.OrdinalIgnoreCase);

                    combineWithHtmlCompletions = metadata.HasHtmlAttributesCollection;
                    var specialAttributes = licenseFacade.IsLicensed ? GetSpecialAttributes(context, control, metadata) : Enumerable.Empty<string>();
                    return GetPropertyNames(context, metadata, MappingMode.Attribute)
                        .Concat(specialAttributes.Select(s => new CompletionInfo(s)))
                        .Where(c => !existingAttrbutes.Contains(c.Text));
                }
                catch
                {
                    // `throwException` lets a caller see the failure; otherwise resolution errors
                    // quietly fall back to HTML completions.
                    if (throwException)
                    {
                        throw;
                    }
                    combineWithHtmlCompletions = true;
                    return emptyCompletion;
                }
            }
            else
            {
                combineWithHtmlCompletions = true;
                return emptyCompletion;
            }
        }

        /// <summary>
        /// Returns extra attribute names that are not declared properties. For a `RouteLink`, these
        /// are `Param-` attributes for each parameter of the route named by a literal `RouteName`
        /// attribute.
        /// </summary>
        public IEnumerable<string> GetSpecialAttributes(DothtmlFileContext context, DothtmlElementNode elementNode, IControlResolverMetadata controlMetadata)
        {
            // route links have params generated based on the route
            if (controlMetadata.Type.FullName == typeof(RouteLink).FullName)
            {
                // The `RouteName` attribute is matched by exact, case-sensitive name, and only a
                // plain text value is used; a binding value gives no name.
                var routeName = (elementNode.Attributes
                    .FirstOrDefault(a => a.AttributeName == nameof(RouteLink.RouteName)))
                    ?.ValueNode as DothtmlValueTextNode;
                var routeText = routeName?.Text;
                var route = context.Configuration.RouteTable.FirstOrDefault(r => r.RouteName == routeText);
                if (route != null)
                {
                    // Declared parameter names are merged with those parsed from the URL and
                    // deduplicated. For example, URL `article/{id}/{title?}` gives `Param-id` and
                    // `Param-title`.
                    return route.ParameterNames
                        .Concat(ExtractParameterNames(route.Url))
                        .Distinct()
                        .Select(p => "Param-" + p);
                }
            }
            return Enumerable.Empty<string>();
        }

        private IEnumerable<string> ExtractParameterNames(string? routeUrl)
        {
            // Captures the text after each `{` up to the first `?`, `}` or `:`, so `{id:int}`
            // yields `id` and `{title?}` yields `title`.
            return Regex.Matches(routeUrl, @"\{([^?}:]+)", RegexOptions.CultureInvariant)
                .OfType<Match>()
                .Select(m => m.Groups[1].Value);
        }

        /// <summary>
        /// Offers values for the property whose attribute contains the cursor. Enum and boolean
        /// values are always available; the remaining cases require a license.
        /// </summary>
        public async Task<IEnumerable<CompletionInfo>> GetAttributeValuesAsync(DothtmlEditorContext context, Func<IEnumerable<string>> allowedTagsNames)
        {
            var property = await GetPropertyByCursorPositionAsync(context);
            if (property == null)
            {
                return emptyCompletion;
            }

            // `Nullable<T>` is unwrapped first, so `bool?` still gets `true`/`false` and a
            // nullable enum still lists its members.
            var type = UnwrapNullable(property.PropertyType.Symbol);

            if (type.TypeKind == TypeKind.Enum)
            {
                return type.GetMembers()
                    .Where(m => m.Kind == SymbolKind.Field)
                    .Select(m => new CompletionInfo(m));
            }

            if (type.EqualTo(typeof(bool)))
            {
                return new[] { new CompletionInfo("false"), new CompletionInfo("true") };
            }

            // Every case below is reserved for licensed use.
            if (!licenseFacade.IsLicensed)
            {
                return emptyCompletion;
            }

            // list allowed tags
            if (property.Name.EndsWith(nameof(HtmlGenericControl.TagName), StringComparison.OrdinalIgnoreCase))
            {
                // Any property whose name ends with `TagName` takes its values from the caller's
                // delegate, which is invoked only on this path.
                return allowedTagsNames().Select(s => new CompletionInfo(s));
            }

            if (property.FullName == RequiredResource.NameProperty.FullName)
            {
                var settings = context.Configuration.Resources;

                // Each resource is described by its runtime type name; an entry with a null value
                // is shown as "group".
                return CompletionHelper.ListResources(settings)
                    .Select(r => new CompletionInfo(r.Key) { Description = r.Value?.GetType().Name ?? "group" });
            }

            if (property.FullName == RouteLink.RouteNameProperty.FullName)
            {
                // The description shows the route URL and its view path, for example `article/{id}
                // => Views/Article.dothtml`.
                return context.Configuration.RouteTable.Select(r => new CompletionInfo(r.RouteName)
                {
                    Description = r.Url + " => " + r.VirtualPath
                });
            }

            if (property.FullName == Content.ContentPlaceHolderIDProperty.FullName)
            {
                var placeholders = GetMasterPagePlaceholders(context);
                return placeholders.Select(m => new CompletionInfo(m));
            }

            return emptyCompletion;
        }

        /// <summary>
        /// True only when the attribute under the cursor belongs to the property group named
        /// `Attributes` declared on `HtmlGenericControl`, that is, a plain HTML attribute.
        /// </summary>
        public async Task<bool> IsCarretOnHtmlAttributeAsync(DothtmlEditorContext context)
        {
            var propertyGroup = (await GetPropertyByCursorPositionAsync(context))?.As<DesignTimeGroupPropertyDescriptor>()?.PropertyGroup;
            return propertyGroup?.Name == "Attributes" &&
                   propertyGroup.DeclaringType?.IsEqualTo(
                       new ResolvedTypeDescriptor(typeof(HtmlGenericControl))) == true;
        }


        /// <summary>
        /// Finds the control at the cursor, then the attribute whose span contains it. Both span
        /// ends are inclusive, so a cursor just after the attribute still counts. The property is
        /// resolved by the attribute's full name in attribute mapping mode.
        /// </summary>
        private static async Task<DesignTimePropertyDescriptorBase?> GetPropertyByCursorPositionAsync(DothtmlEditorContext context)
        {
            var control = (await context.DesignTimeTree.GetRootAsync())?.FindControl(context.CursorPosition) as DesignTimeControl;
            if (control == null)
            {
                return null;
            }

            var attribute = (control.DothtmlNode as DothtmlElementNode)?.Attributes?
                .FirstOrDefault(a => a.StartPosition <= context.CursorPosition && a.EndPosition >= context.CursorPosition);
            if (attribute == null)
            {
                return null;
            }

            return context.ControlResolver.FindProperty(control.Metadata, attribute.GetFullName(), MappingMode.Attribute)
                .As<DesignTimePropertyDescriptorBase>();
        }

        private static IEnumerable<string> GetMasterPagePlaceholders(DothtmlFileContext context)
        {
            // The `@masterPage` directive is found case-insensitively; its value is a path
            // relative to the project directory.
            var masterPage = context.SyntaxTree.Directives.FirstOrDefault(d => string.Equals(d.Name, "masterPage", StringComparison.OrdinalIgnoreCase))?.Value;

            // No placeholders are offered without a directive or when the file context reports
            // problems.
            if (masterPage == null || !context.IsEverythingOk)
            {
                return Enumerable.Empty<string>();
            }

            // Backslashes are normalized to forward slashes. For example, project directory
            // `C:\src\App` with `Views\Site.dotmaster` becomes `C:/src/App/Views/Site.dotmaster`.
            var absoluteMasterPagePath = Path.Combine(context.RoslynProject.FilePath.Apply(Path.GetDirectoryName) ?? string.Empty, masterPage).Replace('\\', '/');

            var dotPrefix = context.Configuration.GetDotPrefix();

            // Collects the `ID` values of `ContentPlaceHolder` and `SpaContentPlaceholder`
            // elements that use the configured control prefix. An ID that is not plain text yields
            // a null entry.
            return TryGetFileNodes(context.ProcessedFilesCache, absoluteMasterPagePath).OfType<DothtmlElementNode>()
                .Where(e => e.TagPrefix == dotPrefix && (e.TagName.Equals("ContentPlaceHolder", StringComparison.OrdinalIgnoreCase) || e.TagName.Equals("SpaContentPlaceholder", StringComparison.OrdinalIgnoreCase)))
                .SelectMany(e => e.Attributes)
                .Where(a => a.AttributeName.Equals("ID", StringComparison.OrdinalIgnoreCase))
                .Select(a => (a.ValueNode as DothtmlValueTextNode)?.Text);
        }

        /// <summary>
        /// Any exception from the cache becomes an empty list, so an unreadable or missing master
        /// page simply offers no placeholders.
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
        /// Merges three sources filtered by mapping mode. Declared properties get priority 150 when
        /// required and 2 otherwise, attached properties get -1, and property-group prefixes get 1.
        /// </summary>
        private static IEnumerable<CompletionInfo> GetPropertyNames(DothtmlFileContext context, IControlResolverMetadata metadata, MappingMode mappingMode)
        {
            var properties = metadata.AllProperties
                .Where(pd => pd.MarkupOptions.MappingMode.HasFlag(mappingMode))
                .Where(pd => NotBlacklisted(metadata, mappingMode, pd))
                .OfType<DesignTimePropertyDescriptor>()
                .Where(pd => pd.RoslynPropertySymbol is not {} symbol || !symbol.HasEditorBrowsableNeverAttribute())
                .Select(pd => new CompletionInfo(pd.Name) {
                    Description = CreatePropertyDescription(pd),
                    Priority = pd.MarkupOptions?.Required ?? false ? 150 : 2,
                    PropertyDescriptor = pd,
                });

            var attached = context.ControlResolver.GetAllAttachedProperties()
                .Where(a => a.MarkupOptions.MappingMode.HasFlag(mappingMode))
                .Select(pd => new CompletionInfo(pd.DeclaringType.IsAssignableFrom(metadata.Type) ? pd.Name : pd.FullName)
                {
                    Description = CreatePropertyDescription(pd),
                    Priority = -1,
                    PropertyDescriptor = pd,
                });

            var groups = metadata.PropertyGroups
                .Where(pg => pg.PropertyGroup.MarkupOptions.MappingMode.HasFlag(mappingMode))
                .Where(pg => !string.IsNullOrEmpty(pg.Prefix))
                .Select(pg => new CompletionInfo(pg.Prefix)
                {
                    Priority = 1,
                    AppendValueMarks = false
                });
            return properties.Concat(attached).Concat(groups);
        }

        private static string? CreatePropertyDescription(DesignTimePropertyDescriptor descriptor)
        {
            // Joins the summary comment and the type's display name with a newline and skips
            // missing parts; if both are missing, the result is an empty string rather than null.
            var summary = descriptor.GetRepresentativeSymbol()?.GetSummaryComment();
            var typeName = descriptor.PropertyType?.Symbol?.ToDisplayString();
            return string.Join("\n", new[] { summary, typeName }.Where(t => t != null));
        }

        /// <summary>
        /// `InnerText` is hidden on every control whose type name is not `HtmlGenericControl`, and
        /// `DataContext` is hidden on `GridViewColumn` and its subclasses.
        /// </summary>
        private static bool NotBlacklisted(IControlResolverMetadata metadata, MappingMode mappingMode, IPropertyDescriptor p)
        {
            return (metadata.Type.Name == "HtmlGenericControl" || p.FullName != HtmlGenericControl.InnerTextProperty.FullName)
                    && (!metadata.Type.IsAssignableTo(new ResolvedTypeDescriptor(typeof(GridViewColumn))) || p.FullName != GridViewColumn.DataContextProperty.FullName);
        }

        /// <summary>
        /// Every control assignable to the expected type contributes one completion for each of its
        /// full tag names.
        /// </summary>
        private static IEnumerable<CompletionInfo> FilterControlNames(IEnumerable<DesignTimeControlMetadata> allControls, ITypeDescriptor propertyType)
        {
            return allControls
                .Where(c => c.Type.IsAssignableTo(propertyType ?? defaultControlType))
                .SelectMany(GetControlCompletions);
        }

        private static IEnumerable<CompletionInfo> GetControlCompletions(DesignTimeControlMetadata control)
        {
            // The symbol is attached only for design-time type descriptors; other types give a
            // completion without a symbol.
            return control.FullTagNames.Select(n => new CompletionInfo((control.Type as DesignTimeTypeDescriptor)?.Symbol, n));
        }


        /// <summary>
        /// Matches `System.Nullable` by name and namespace and returns its first named type
        /// argument; any other type is returned unchanged.
        /// </summary>
        private ITypeSymbol UnwrapNullable(ITypeSymbol type)
        {
            if (type.As<INamedTypeSymbol>()?.Name == "Nullable" && type.As<INamedTypeSymbol>()?.ContainingNamespace?.Name == "System")
            {
                return type.As<INamedTypeSymbol>().TypeArguments.OfType<INamedTypeSymbol>().FirstOrDefault();
            }

            return type;
        }


        /// <summary>
        /// A single completion entry. It carries the inserted text, an optional symbol and
        /// description, a sort priority, and the property descriptor used for duplicate checks in
        /// element completion.
        /// </summary>
        public class CompletionInfo
        {
            /// <summary>
            /// When true, the host is expected to append value quotes after the name; group
            /// prefixes turn this off.
            /// </summary>
            public bool AppendValueMarks { get; set; } = true;

            public CompletionInfo(string text)
            {
                Text = text;
            }

            public CompletionInfo(ISymbol? symbol, string? text = null)
            {
                Symbol = symbol;
                // Without explicit text, the symbol's name is used.
                Text = text ?? symbol.Name;
            }

            public string Text { get; set; }

            public ISymbol? Symbol { get; set; }

            public string? Description { get; set; }

            public int Priority { get; set; }

            public DesignTimePropertyDescriptor? PropertyDescriptor { get; set; }

            public string? GetDescription()
            {
                // An explicit description takes precedence over the symbol's summary comment.
                return Description ?? Symbol?.GetSummaryComment();
            }

            public override string ToString()
                => string.Format("{0} ({1}) : {2}", Text, GetDescription(), Symbol);
        }
    }
}
