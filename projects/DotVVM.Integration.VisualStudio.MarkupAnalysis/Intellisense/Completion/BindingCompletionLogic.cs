/*
 * Builds IntelliSense suggestions for DotVVM binding expressions from the Roslyn compilation
 * behind the design-time tree. GetAllSuggestionsAsync finds the current binding and the completion
 * target under the cursor. After a dot that resolves to a namespace or type, it returns that
 * symbol's members. Anywhere else it merges several sources: binding parameters, root namespaces
 * of every project, members of the data-context type, aliases, imported namespaces and lambda
 * parameters in scope. It then ranks the merged list against the type the bound property expects.
 * Members are grouped by name so overloads become one SuggestedSymbolInfo, and the public Filter*
 * extensions let callers prune the result afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Framework.Binding.Expressions;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Configuration;
using DotVVM.Framework.Controls.Infrastructure;
using DotVVM.Framework.ViewModel;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.Environment;
using Microsoft.CodeAnalysis;
using Newtonsoft.Json;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion
{
    /// <summary>
    /// Holds no state: every member is static and works only from its arguments and the editor
    /// context passed in.
    /// </summary>
    public static class BindingCompletionLogic
    {
        /// <summary>
        /// Returns an empty list when there is no current binding or no compilation, or when the
        /// cursor follows a dot whose left side did not resolve. Otherwise the result comes from
        /// one of two branches, and both end in SetMatchPriority.
        /// </summary>
        public static async Task<IEnumerable<SuggestedSymbolInfo>>
            GetAllSuggestionsAsync(DothtmlEditorContext context,
                IDotvvmVersionProvider dotvvmVersionProvider)
        {
            var binding = await context.GetCurrentDesignTimeBinding();
            // TreeResolver may be null, which makes both bindingResolver and c null, so the check
            // below returns early. Past that check, bindingResolver is known to be non-null for
            // the alias lookup.
            var bindingResolver = context.DesignTimeTree.TreeResolver?.BindingRegistry.BindingTypeResolver;
            var c = bindingResolver?.Compilation;
            if (binding == null || c == null)
                return Enumerable.Empty<SuggestedSymbolInfo>();

            // Works out, from the cursor offset, whether the cursor sits in a member access and
            // which symbol stands left of the dot.
            var completionTargetInfo = binding.GetCompletionTarget(c, context.CursorPosition);
            // Stays null when no namespace or type was resolved for the target, which selects the
            // global branch below.
            var targetType = completionTargetInfo.Symbol?.As<INamespaceOrTypeSymbol>();

            // Fetched before the branch but only used by the global branch, to hide extension
            // parameters the project's DotVVM version cannot use.
            var dotvvmVersion = await dotvvmVersionProvider.GetCurrentProjectDotvvmVersionAsync();

            if (targetType == null)
            {
                // After a dot whose left side is unknown, as in "Foo." with Foo unresolved, global
                // names would be wrong, so nothing is offered.
                if (completionTargetInfo.IsMemberAccess)
                    return Enumerable.Empty<SuggestedSymbolInfo>();

                // the cursor is not in the member access expression -> get all accessible types and members
                var globalParameterSuggestions = await GetGlobalParameterSuggestions(context, dotvvmVersion);
                // Scans the root namespaces of every project in the solution. This is independent
                // of the binding and is awaited before the other sources are combined.
                var globalNamespaceSuggestions = await GetGlobalNamespaceSuggestionsAsync(context);
                var allSuggestions = globalParameterSuggestions
                    .Concat(globalNamespaceSuggestions)
                    .Concat(GetGlobalContextTypeSuggestions(binding))
                    .Concat(GetGlobalAliasesSuggestions(binding, bindingResolver));
                var globalImportedNamespaces = await GetGlobalImportedNamespacesSuggestionsAsync(context);
                // The sources keep their own Priority values: parameters 4, data-context members
                // 3, directive imports 1, solution namespaces 0 and lambda parameters 5. Names
                // appearing in several sources are not merged across them.
                return allSuggestions.Concat(globalImportedNamespaces).Concat(GetDefaultImportedNamespaces(context))
                    .Concat(GetContextSuggestions(context)).SetMatchPriority(binding);
            }
            else
            {
                // the cursor is inside the member access expression -> return members of type of the expression
                return GetNamespaceOrTypeSuggestions(completionTargetInfo.InStaticContext, targetType).SetMatchPriority(binding);
            }
        }

        /// <summary>
        /// Mutates each suggestion in place and materializes the list with ToList, so the
        /// assignments happen now rather than on later enumeration. For a binding on a string
        /// property, a suggestion whose ResultType is string gets 5 and one returning int gets 0.
        /// When the binding's parent is not a property setter, every suggestion with a ResultType
        /// gets 0. Suggestions without a ResultType keep their previous MatchPriority.
        /// </summary>
        public static IEnumerable<SuggestedSymbolInfo> SetMatchPriority(this IEnumerable<SuggestedSymbolInfo> symbols, DesignTimeBinding binding)
        {
            var propertyType = binding.Parent.As<DesignTimePropertySetter>()?.Property?.PropertyType;
            return symbols.Select(s =>
            {
                if (s.ResultType != null)
                {
                    s.MatchPriority = propertyType != null && propertyType.IsAssignableFrom(new DesignTimeTypeDescriptor(s.ResultType))
                        ? 5 /* Exact type match */
                        : 0; /* Not an exact type match */
                }
                return s;
            }).ToList();
        }
        
        /// <summary>
        /// Type targets list their members, static or instance according to isInStaticContext.
        /// Namespace targets list their public child namespaces and types.
        /// </summary>
        public static IEnumerable<SuggestedSymbolInfo> GetNamespaceOrTypeSuggestions(bool isInStaticContext, INamespaceOrTypeSymbol targetType) =>
            targetType.IsType ?
            GetCompletionsForType(targetType.CastTo<ITypeSymbol>(), isInStaticContext).ToList() :
            GetCompletionsForNamespace(targetType.CastTo<INamespaceSymbol>()).ToList();

        /// <summary>
        /// Keeps every non-method entry. A method is kept only when its result type lives in the
        /// binding helper namespace, or when its description begins with the full name of a
        /// configured default extension parameter type.
        /// </summary>
        public static IEnumerable<SuggestedSymbolInfo> FilterMethodMembers(this IEnumerable<SuggestedSymbolInfo> suggestedSymbols, DothtmlEditorContext context) =>
            suggestedSymbols.Where(ss => ss.SymbolKind != SymbolKind.Method || ss.ResultType?.NamespaceName() == "DotVVM.Framework.Binding.HelperNamespace" || IsOfDefaultParameterType(context, ss));

        /// <summary>
        /// A plain prefix test on the display string. It returns false when the description is
        /// empty, or when the configuration, markup section or parameter list is missing. Entries
        /// without a parameter type name are skipped.
        /// </summary>
        private static bool IsOfDefaultParameterType(DothtmlEditorContext context, SuggestedSymbolInfo ss)
        {
            if (String.IsNullOrEmpty(ss.Description)) return false;
            return context.Configuration?.Markup?.DefaultExtensionParameters
                ?.Where(e => !String.IsNullOrEmpty(e?.ParameterType?.FullName))
                .Any(e => ss.Description.StartsWith(e.ParameterType.FullName)) ?? false;
        }

        /// <summary>
        /// Drops only global entries that are namespaces, named types or aliases. Non-global
        /// entries, and global parameters or context members of any other kind, pass through.
        /// </summary>
        public static IEnumerable<SuggestedSymbolInfo> FilterGlobalNamespacesTypesKeywords(this IEnumerable<SuggestedSymbolInfo> suggestedSymbols) =>
            suggestedSymbols.Where(ss =>
                !ss.IsGlobal ||
                ss.SymbolKind != SymbolKind.Namespace && ss.SymbolKind != SymbolKind.NamedType && ss.SymbolKind != SymbolKind.Alias);

        public static IEnumerable<SuggestedSymbolInfo> FilterInjectedServices(this IEnumerable<SuggestedSymbolInfo> suggestedSymbols) =>
            suggestedSymbols.Where(ss => !ss.IsInjectedService);

        public static IEnumerable<SuggestedSymbolInfo> FilterObjectMembers(this IEnumerable<SuggestedSymbolInfo> suggestedSymbols, IEnumerable<string> whitelistedMembers) =>
            FilterTypeMembers(suggestedSymbols, typeof(object), whitelistedMembers);

        public static IEnumerable<SuggestedSymbolInfo> FilterEnumMembers(this IEnumerable<SuggestedSymbolInfo> suggestedSymbols, IEnumerable<string> whitelistedMembers) =>
            FilterTypeMembers(suggestedSymbols, typeof(Enum), whitelistedMembers);

        /// <summary>
        /// The blacklist is the names of the public members that reflection reports for the given
        /// runtime type. A suggestion survives if its ContainingTypeFullName is exactly that type,
        /// its name is not blacklisted, or its name is whitelisted; all comparisons are ordinal and
        /// case-sensitive. For example, ToString listed on a view-model type is removed unless
        /// "ToString" is in the whitelist. ContainingTypeFullName is the queried type, so the first
        /// exception only applies when completing on object or Enum itself.
        /// </summary>
        private static IEnumerable<SuggestedSymbolInfo> FilterTypeMembers(this IEnumerable<SuggestedSymbolInfo> suggestedSymbols, Type typeToFilter, IEnumerable<string> whitelistedMembers)
        {
            var blacklist = typeToFilter
                .GetMembers()
                .Select(m => m.Name)
                .ToHashSet(StringComparer.Ordinal);

            return suggestedSymbols.Where(symbol =>
                string.CompareOrdinal(symbol.ContainingTypeFullName, typeToFilter.FullName) == 0
                || !blacklist.Contains(symbol.Name)
                || whitelistedMembers.Contains(symbol.Name, StringComparer.Ordinal));
        }

        public static IEnumerable<SuggestedSymbolInfo> FilterNonBindable(this IEnumerable<SuggestedSymbolInfo> suggestedSymbols) =>
            suggestedSymbols.Where(s => s.AllowBinding);

        /// <summary>
        /// Removes names of IDotvvmViewModel members, but only from suggestions flagged as coming
        /// from a type with a DotVVM view-model base. Same-named members of other types are kept.
        /// </summary>
        public static IEnumerable<SuggestedSymbolInfo> FilterDotvvmMembers(this IEnumerable<SuggestedSymbolInfo> suggestedSymbols)
        {
            // these properties are set by DotVVM and are likely to confuse users
            var blacklist = typeof(IDotvvmViewModel)
                .GetMembers()
                .Select(m => m.Name);

            return suggestedSymbols.Where(suggestion => !suggestion.IsOnDotvvmViewModelType
                || !blacklist.Contains(suggestion.Name, StringComparer.Ordinal));
        }

        /// <summary>
        /// Hides members carrying [EditorBrowsable] with a constructor argument equal to 1, which
        /// is EditorBrowsableState.Never. A default (uninitialized) attribute array counts as no
        /// attributes, so the suggestion is kept.
        /// </summary>
        public static IEnumerable<SuggestedSymbolInfo> FilterEditorBrowsableAttributes(this IEnumerable<SuggestedSymbolInfo> suggestedSymbols) =>
            suggestedSymbols.Where(ss => ss.MemberAttributes.IsDefault || !ss.MemberAttributes.Any(a => a.AttributeClass.ToDisplayString() == typeof(EditorBrowsableAttribute).FullName && a.ConstructorArguments.Count(arg => (int)arg.Value == 1) > 0));

        /// <summary>
        /// True for a string property whose containing type passes TestResourceType; it feeds
        /// IsResourceStringProperty.
        /// </summary>
        private static bool IsResourceClass(ISymbol symbol) =>
            symbol.Kind == SymbolKind.Property &&
            symbol.CastTo<IPropertySymbol>().Type.FullName().Equals("System.String") &&
            symbol.CastTo<IPropertySymbol>().ContainingType.Apply(TestResourceType)
            ;

        /// <summary>
        /// True when any base type's full name equals IDotvvmViewModel or DotvvmViewModelBase; a
        /// null symbol gives false.
        /// </summary>
        private static bool TestViewModelStandardBases(ITypeSymbol symbol) =>
            symbol != null &&
            new List<string>() { typeof(IDotvvmViewModel).FullName, typeof(DotvvmViewModelBase).FullName }.Intersect(
                symbol.BaseTypes().Select(bt => bt.FullName())).Any();

        /// <summary>
        /// A named type counts as a resource class when its own or inherited public members include
        /// a public ResourceManager property of type System.Resources.ResourceManager. The true
        /// argument includes static members in that search.
        /// </summary>
        private static bool TestResourceType(ISymbol symbol) =>
            symbol.Kind == SymbolKind.NamedType &&
            symbol.CastTo<INamedTypeSymbol>().BaseTypeAndSelfPublicMembers(true).Any(IsResourceManagerProperty);

        private static bool IsResourceManagerProperty(ISymbol s) =>
            s.DeclaredAccessibility == Accessibility.Public
            && s.Kind == SymbolKind.Property
            && s.Name == "ResourceManager"
            && s.CastTo<IPropertySymbol>().Type.ToDisplayString().Equals("System.Resources.ResourceManager");

        /// <summary>
        /// Gets the import directives that automatically import some namespace into the view.
        /// </summary>
        public static IEnumerable<SuggestedSymbolInfo> GetDefaultImportedNamespaces(DothtmlEditorContext context)
        {
            // A missing configuration or markup section yields no suggestions instead of an
            // exception.
            var config = context.Configuration;
            if (config == null) return Enumerable.Empty<SuggestedSymbolInfo>();
            var markupConfig = config.Markup;
            if (markupConfig == null) return Enumerable.Empty<SuggestedSymbolInfo>();
            // Grouping by namespace name collapses duplicate imports. Names that TypeFinder cannot
            // resolve to a namespace are dropped, and the resulting entries carry neither IsGlobal
            // nor an explicit Priority.
            return markupConfig.ImportedNamespaces
                .GroupBy(i => i.Namespace)
                .Select(i => context.TypeFinder.FindSymbol(i.Key) as INamespaceSymbol)
                .Where(n => n != null)
                .SelectMany(GetCompletionsForNamespace)
                .ToList();
        }

        /// <summary>
        /// Only public members that can be named in code are listed. Members sharing a name
        /// collapse into one entry; for example, Foo and Foo&lt;T&gt; give one "Foo" entry whose
        /// description lists both display strings. The kind is taken from the first member of the
        /// group.
        /// </summary>
        private static IEnumerable<SuggestedSymbolInfo> GetCompletionsForNamespace(INamespaceSymbol @namespace) =>
            @namespace.GetMembers()
                .Where(s => s.DeclaredAccessibility == Accessibility.Public && s.CanBeReferencedByName)
                .GroupBy(m => m.Name)
                .Select(group => new SuggestedSymbolInfo()
                {
                    Name = group.Key,
                    Description = String.Join(", ", group.Select(m => m.ToDisplayString())),
                    SymbolKind = group.First().Kind,
                    IsResourceClass = TestResourceType(group.FirstOrDefault())
                })
                .ToList();


        /// <summary>
        /// A null type yields an empty sequence through the ?? fallback. Per-group flags come from
        /// the first member, while ContainingTypeFullName is always the queried type rather than
        /// the member's declaring type. TestViewModelStandardBases is evaluated for the queried
        /// type on every group.
        /// </summary>
        private static IEnumerable<SuggestedSymbolInfo> GetCompletionsForType(ITypeSymbol type, bool isInStaticContext = false) =>
            type?.BaseTypeAndSelfPublicMembers(isInStaticContext)
                .GroupBy(m => m.Name)
                .Select(group => new SuggestedSymbolInfo()
                {
                    Name = group.Key,
                    Description = String.Join(", ", group.Select(m => m.ToDisplayString())),
                    SymbolKind = group.First().Kind,
                    IsOnDotvvmViewModelType = TestViewModelStandardBases(type),
                    IsResourceClass = TestResourceType(group.FirstOrDefault()),
                    IsResourceStringProperty = IsResourceClass(group.FirstOrDefault()),
                    AllowBinding = DecideAllowBinding(group.FirstOrDefault()),
                    ResultType = GetResultType(group.FirstOrDefault()),
                    MemberAttributes = group.First().GetAttributes(),
                    ContainingTypeFullName = type.FullName()
                })
                .ToList() ??
            Enumerable.Empty<SuggestedSymbolInfo>();

        /// <summary>
        /// Provide suggestions regarding context of the binding.
        /// </summary>
        private static async Task<IEnumerable<SuggestedSymbolInfo>> GetGlobalParameterSuggestions(DothtmlEditorContext context, Version dotvvmVersion) =>
            (
                await context.GetCurrentDesignTimeBinding())
                .BindingLocalParameters?
                .Where(p => p != null)
                .Where(p => IsExtensionParameterSupportedByProjectDotvvmVersion(dotvvmVersion, p))
                .Where(IsExtensionParameterAdvisedToUse)
                .Select(p => new SuggestedSymbolInfo()
                {
                    Name = p.Name,
                    Description = p.Type == null
                        ? "???"
                        : p.Type.ToDisplayString(),
                    SymbolKind = SymbolKind.Field,
                    IsOnDotvvmViewModelType = false,
                    IsDotvvmParameter = true,
                    IsGlobal = true,
                    Priority = 4,
                    ResultType = p.Type,
                    IsInjectedService = p.OriginalExtensionParameter is InjectedServiceExtensionParameter
                })
                .ToList() ??
            Enumerable.Empty<SuggestedSymbolInfo>();

        /// <summary>
        /// Lists members of the default data-context parameter's type as global entries with
        /// Priority 3. IsResourceClass and IsResourceStringProperty are not copied over, and a
        /// missing context type gives an empty list.
        /// </summary>
        private static IEnumerable<SuggestedSymbolInfo> GetGlobalContextTypeSuggestions(DesignTimeBinding binding) =>
            GetCompletionsForType(binding.DefaultBindingLocalParameter?.Type)
                .Select(s => new SuggestedSymbolInfo()
                {
                    Name = s.Name,
                    SymbolKind = s.SymbolKind,
                    IsGlobal = true,
                    Description = s.Description,
                    IsDotvvmParameter = s.IsDotvvmParameter,
                    IsOnDotvvmViewModelType = s.IsOnDotvvmViewModelType,
                    AllowBinding = s.AllowBinding,
                    Priority = 3,
                    ResultType = s.ResultType,
                    MemberAttributes = s.MemberAttributes,
                    ContainingTypeFullName = s.ContainingTypeFullName
                })
                .ToList();

        /// <summary>
        /// Each alias the resolver knows for this binding becomes one suggestion through
        /// SuggestedSymbolInfo.FromAlias.
        /// </summary>
        private static IEnumerable<SuggestedSymbolInfo> GetGlobalAliasesSuggestions(DesignTimeBinding binding, DesignTimeBindingTypeResolver bindingResolver) =>
            bindingResolver.GetAllAliases(binding).Select(SuggestedSymbolInfo.FromAlias).ToList();

        /// <summary>
        /// Hides parameters typed as DotvvmView and the parameters named _parent0 and _parent1;
        /// everything else is offered.
        /// </summary>
        private static bool IsExtensionParameterAdvisedToUse(BindingLocalParameter bindingLocalParameter)
        {
            if (bindingLocalParameter.Type?.ToDisplayString() == typeof(DotvvmView).FullName)
                return false;
            if (bindingLocalParameter.Name == "_parent0" || bindingLocalParameter.Name == "_parent1")
                return false;
            return true;
        }
        /// <summary>
        /// Ordinary binding parameters always pass. Extension parameters of the listed kinds are
        /// rejected when the project version is below 2.0.0: an injected service is hidden for a
        /// 1.1 project and shown for 2.0.
        /// </summary>
        private static bool IsExtensionParameterSupportedByProjectDotvvmVersion(Version dotvvmVersion, BindingLocalParameter bindingLocalParameter)
        {
            if (!bindingLocalParameter.IsExtensionParameter) return true;
            var minVersion = new Version(2, 0, 0);
            if (dotvvmVersion < minVersion && (
                bindingLocalParameter.OriginalExtensionParameter is InjectedServiceExtensionParameter
                || bindingLocalParameter.OriginalExtensionParameter is BindingCollectionInfoExtensionParameter
                || bindingLocalParameter.OriginalExtensionParameter is CurrentCollectionIndexExtensionParameter
                || bindingLocalParameter.OriginalExtensionParameter is CurrentMarkupControlExtensionParameter
                || bindingLocalParameter.OriginalExtensionParameter is BindingPageInfoExtensionParameter
                || bindingLocalParameter.OriginalExtensionParameter is Framework.Configuration.RestApiRegistrationHelpers.ApiExtensionParameter
            ))
                return false;
            return true;
        }


        /// <summary>
        /// Uses only import directives that have no alias, no error and name a namespace. Their
        /// public, nameable namespaces and types are grouped by name into global entries with
        /// Priority 1.
        /// </summary>
        public static async Task<IEnumerable<SuggestedSymbolInfo>> GetGlobalImportedNamespacesSuggestionsAsync(
            DothtmlEditorContext context)
        {
            return (await context.DesignTimeTree.GetImportDirectivesAsync())
                .Where(id => !id.HasAlias && !id.HasError && id.IsNamespace)
                .SelectMany(id => id.ResultSymbol.CastTo<INamespaceSymbol>().GetMembers())
                .OfType<INamespaceOrTypeSymbol>()
                .Where(s => s.DeclaredAccessibility == Accessibility.Public && s.CanBeReferencedByName)
                .GroupBy(m => m.Name)
                .Select(group => new SuggestedSymbolInfo()
                {
                    Name = group.Key,
                    Description = String.Join(", ", group.Select(m => m.ToDisplayString())),
                    SymbolKind = group.First().Kind,
                    IsGlobal = true,
                    Priority = 1
                })
                .ToList();
        }

        /// <summary>
        /// The same root namespace declared in several projects becomes a single entry, with every
        /// declaration joined into its description. These entries get Priority 0.
        /// </summary>
        public static async Task<IEnumerable<SuggestedSymbolInfo>> GetGlobalNamespaceSuggestionsAsync(
            DothtmlEditorContext context)
        {
            return (await context.RoslynSolution.Projects.SelectManyAsync(SelectProjectNamespacesAsync))
                .GroupBy(m => m.Name)
                .Select(group => new SuggestedSymbolInfo()
                {
                    Name = group.Key,
                    Description = String.Join(", ", group.Select(m => m.ToDisplayString())),
                    SymbolKind = group.First().Kind,
                    IsGlobal = true,
                    Priority = 0
                })
                .ToList();
        }

        /// <summary>
        /// Collects parameters of every lambda in the binding's value hierarchy. The dictionary
        /// keys on the name, so when two lambdas declare the same name, the one enumerated later
        /// replaces the earlier entry. Parameters without a declared type show "???".
        /// </summary>
        public static IEnumerable<SuggestedSymbolInfo> GetContextSuggestions(DothtmlEditorContext context)
        {
            var lambdas = context.GetBindingValueHierarchy()
                .Where(n => n is LambdaBindingParserNode)
                .Cast<LambdaBindingParserNode>();

            Dictionary<string, SuggestedSymbolInfo> result = new Dictionary<string, SuggestedSymbolInfo>();
            foreach (var p in lambdas.SelectMany(lambda => lambda.ParameterExpressions))
            {
                var name = p.Name.ToDisplayString();
                var type = p.Type != null ? p.Type.ToDisplayString() : "???";
                result[name] = new SuggestedSymbolInfo()
                {
                    Name = name,
                    Description = type,
                    SymbolKind = SymbolKind.Local,
                    IsGlobal = false,
                    Priority = 5
                };
            }
            return result.Select(s => s.Value);
        }

        /// <summary>
        /// Starts every selector before awaiting, so the tasks run concurrently. Results are
        /// flattened in source order, and a failure in any task surfaces from Task.WhenAll.
        /// </summary>
        public static async Task<IEnumerable<TResult>> SelectManyAsync<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, Task<IEnumerable<TResult>>> selector){
            var tasks = new List<Task<IEnumerable<TResult>>>();
            foreach (var value in source) {
                tasks.Add(selector(value));
            }

            var results = await Task.WhenAll(tasks);
            var result = new List<TResult>();
            foreach (var item in results) {
                foreach (var item2 in item) {
                    result.Add(item2);
                }
            }
            return result;
        }

        /// <summary>
        /// Maps a symbol to the type its use would produce: a type to itself, a property, field,
        /// local or parameter to its declared type, and a method to its return type. Anything else,
        /// such as a namespace or an event, gives null, which leaves MatchPriority untouched.
        /// </summary>
        public static ITypeSymbol GetResultType(this ISymbol symbol)
        {
            switch (symbol)
            {
                case ITypeSymbol s:
                    return s;
                case IPropertySymbol prop:
                    return prop.Type;
                case IFieldSymbol field:
                    return field.Type;
                case IMethodSymbol method:
                    return method.ReturnType;
                case ILocalSymbol local:
                    return local.Type;
                case IParameterSymbol parameter:
                    return parameter.Type;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns an empty list for a null project or one without a compilation. Only the public
        /// top-level namespaces directly under the global namespace are taken.
        /// </summary>
        private static async Task<IEnumerable<INamespaceOrTypeSymbol>> SelectProjectNamespacesAsync(Project p)
        {
            if (p == null) return Enumerable.Empty<INamespaceOrTypeSymbol>();

            var c = await p.GetCompilationAsync();
            if (c == null) return Enumerable.Empty<INamespaceOrTypeSymbol>();

            return c.GlobalNamespace
                ?.GetMembers()
                ?.Where(s => s.IsNamespace && s.DeclaredAccessibility == Accessibility.Public && s.CanBeReferencedByName);
        }
        
        /// <summary>
        /// Returns true when binding the symbol is allowed. Used throughout DotVVM (IntelliSense, Control Inspector, and so on).
        /// </summary>
        private static bool DecideAllowBinding(ISymbol symbol)
        {
            // Symbols that are not properties are bindable unless they are fields. A field is
            // bindable only when it is const or both static and readonly, so an instance field
            // gives false, while methods, types and null give true.
            if (!(symbol is IPropertySymbol s))
                return !(symbol is IFieldSymbol f) ||
                       f.IsConst ||
                       (f.IsStatic && f.IsReadOnly); // readonly fields are bindable

            // Matches [Bind] with a single constructor argument of type Direction by comparing
            // display strings with the reflection type names, then checks whether that argument's
            // value is Direction.None.
            var hasDirectionNone = s.GetAttributes()
                    .Where(a => a.AttributeClass.ToDisplayString() == typeof(BindAttribute).ToString() && a.ConstructorArguments.Count() == 1)
                    .Where(a => a.ConstructorArguments.Single().Type.ToDisplayString() == typeof(Direction).ToString())
                    .Select(a => a.ConstructorArguments.Single().Value)
                    .Where(v => (Direction)v == Direction.None)
                    .Any(); // Cannot bind properties with [Bind(Direction.None)]

            // Attributes are compared by the full name of Newtonsoft's JsonIgnoreAttribute.
            var hasJsonIgnoreAttribute = s.GetAttributes().Any(a => a.AttributeClass.ToDisplayString() == typeof(JsonIgnoreAttribute).ToString()); // JsonIgnored properties are not serialized

            // A property is bindable only when it has neither [Bind(Direction.None)] nor
            // [JsonIgnore].
            return !hasDirectionNone && !hasJsonIgnoreAttribute;

        }
    }
}
