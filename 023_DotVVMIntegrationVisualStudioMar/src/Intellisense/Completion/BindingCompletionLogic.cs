/*
 * Builds IntelliSense suggestions for DotVVM binding expressions in the markup editor.
 * GetAllSuggestionsAsync finds the binding under the cursor and its completion target. When that
 * target resolves to a type or namespace, it lists the target's public members. Otherwise it
 * gathers global suggestions from five sources, each tagged with a fixed Priority: binding
 * parameters, root namespaces from every Roslyn project, members of the data context type, aliases
 * and keywords, and members of imported namespaces. SetMatchPriority then ranks typed suggestions
 * by whether they fit the target property, and the Filter* extension methods each narrow a
 * suggestion sequence by one rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Configuration;
using DotVVM.Framework.Controls.Infrastructure;
using DotVVM.Framework.ViewModel;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Services;
using DotVVM.Integration.VisualStudio.Telemetry.Profiling;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Editing;
using Newtonsoft.Json;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.Telemetry;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion
{
    /// <summary>
    /// Holds no state: every suggestion list is rebuilt from the DothtmlEditorContext on each call.
    /// </summary>
    public static class BindingCompletionLogic
    {
        /// <summary>
        /// Returns an empty result when no binding is under the cursor, or when the tree has no
        /// resolver or compilation. It is also empty when the cursor follows a member access whose
        /// target is neither a namespace nor a type.
        /// </summary>
        public static async Task<IEnumerable<SuggestedSymbolInfo>> GetAllSuggestionsAsync(DothtmlEditorContext context, IDotvvmVersionProvider dotvvmVersionProvider)
            {
            using (Profiler.Track())
            {
                // These are declared outside the PART 1 profiling scope so that PART 2 can still
                // read them after that using block has ended.
                DesignTimeBinding? binding;
                DesignTimeBindingTypeResolver? bindingResolver;
                CompletionTarget completionTargetInfo;
                INamespaceOrTypeSymbol? targetType;
                using (Profiler.Track("GetAllSuggestionsAsync() / PART 1"))
                {

                    binding = await Profiler.TrackAsync(() => context.GetCurrentDesignTimeBinding(), "GetAllSuggestionsAsync().GetCurrentDesignTimeBinding()");
                    // A null TreeResolver propagates to a null bindingResolver and
                    // hostCompilation, which takes the early return below.
                    bindingResolver = context.DesignTimeTree.TreeResolver?.BindingRegistry.BindingTypeResolver;
                    var hostCompilation = bindingResolver?.Compilation;
                    if (binding == null || hostCompilation == null)
                    {
                        return Enumerable.Empty<SuggestedSymbolInfo>();
                    }

                    // The completion target tells which symbol the cursor position completes
                    // against. It also reports whether the cursor follows a member access and
                    // whether that access is static.
                    completionTargetInfo = Profiler.Track(() => binding.GetCompletionTarget(hostCompilation, context.CursorPosition), "GetAllSuggestionsAsync().GetCompletionTarget()");
                    var symbol = completionTargetInfo.Symbol;
                    // targetType stays null unless the symbol resolves to a namespace or type,
                    // which selects the global-suggestion branch.
                    targetType = symbol?.As<INamespaceOrTypeSymbol>();
                }
                    // The project's DotVVM version is only used to hide extension parameters that
                    // older versions do not support.
                    var dotvvmVersion = await Profiler.TrackAsync(() => (dotvvmVersionProvider.GetCurrentProjectDotvvmVersionAsync()), "GetAllSuggestionsAsync() / GetCurrentProjectDotvvmVersionAsync()");
                    using (Profiler.Track("GetAllSuggestionsAsync() / PART 2"))
                    {
                        if (targetType == null)
                        {
                            // After a member access whose target did not resolve, no global names
                            // can follow, so nothing is suggested.
                            if (completionTargetInfo.IsMemberAccess)
                            {
                                return Enumerable.Empty<SuggestedSymbolInfo>();
                            }
                            // Concatenation order is parameters (Priority 4), root namespaces (0),
                            // data context members (3) and aliases (2).
                            var globalParameterSuggestions = await GetGlobalParameterSuggestions(context, dotvvmVersion);
                            var globalNamespaceSuggestions = await GetGlobalNamespaceSuggestionsAsync(context);
                            var globalAliases =
                                globalParameterSuggestions
                                    .Concat(globalNamespaceSuggestions)
                                    .Concat(GetGlobalContextTypeSuggestions(binding))
                                    .Concat(GetGlobalAliasesSuggestions(binding, bindingResolver));

                            // Imported namespace members get Priority 1. Namespaces imported
                            // through configuration are added after them, with no Priority set.
                            var importedNamespaces = await GetGlobalImportedNamespacesSuggestionsAsync(context);
                            return globalAliases
                                .Concat(importedNamespaces)
                                .Concat(GetDefaultImportedNamespaces(context))
                                .SetMatchPriority(binding);
                            

                        }
                        // InStaticContext is passed on so that a type name followed by a dot lists
                        // that type's static-context member set.
                        return GetNamespaceOrTypeSuggestions(completionTargetInfo.InStaticContext, targetType)
                            .SetMatchPriority(binding);
                    }

            }
        }

        /// <summary>
        /// Only suggestions with a ResultType are re-ranked; it gets 5 if the setter's property
        /// type accepts it, otherwise 0. Example: a string property offered to a string-typed
        /// property gets 5, and an int one gets 0. ToList forces this to run once, and the objects
        /// are changed in place.
        /// </summary>
        public static IEnumerable<SuggestedSymbolInfo> SetMatchPriority(this IEnumerable<SuggestedSymbolInfo> symbols,DesignTimeBinding binding)
        {
            return Profiler.Track(() =>
            {
                var propertyType = binding.Parent.As<DesignTimePropertySetter>()?.Property?.PropertyType;
                return symbols.Select(s =>
                {
                    if (s.ResultType != null)
                    {
                        // Suggestions whose result type fits the target property get 5, others 0;
                        // suggestions with no ResultType (namespaces, aliases, imported names)
                        // keep their existing MatchPriority. Outside a property setter there is
                        // no propertyType, so typed suggestions get 0.
                        s.MatchPriority =
                            (propertyType?.IsAssignableFrom(new DesignTimeTypeDescriptor(s.ResultType)) == true)
                            ? 5
                            : 0;
                    }

                    return s;
                }).ToList();
            },nameof(SetMatchPriority));
        }

        /// <summary>
        /// IsType decides whether the target is cast to a type and its members listed, or cast to a
        /// namespace and its members listed.
        /// </summary>
        public static IEnumerable<SuggestedSymbolInfo> GetNamespaceOrTypeSuggestions(bool isInStaticContext, INamespaceOrTypeSymbol targetType)
        {            
            return Profiler.Track(() => (targetType.IsType
                    ? GetCompletionsForType(targetType.CastTo<ITypeSymbol>(), isInStaticContext)
                    : GetCompletionsForNamespace(targetType.CastTo<INamespaceSymbol>()))
                .ToList(),nameof(GetNamespaceOrTypeSuggestions));
        }

        /// <summary>
        /// Non-method suggestions always pass. A method passes only if its ResultType lies in
        /// DotVVM's binding helper namespace, or if it belongs to a configured default extension
        /// parameter type.
        /// </summary>
        public static IEnumerable<SuggestedSymbolInfo> FilterMethodMembers(this IEnumerable<SuggestedSymbolInfo> suggestedSymbols, DothtmlEditorContext context)
            => suggestedSymbols.Where(ss => ss.SymbolKind == SymbolKind.Method ? ss.ResultType?.NamespaceName() == "DotVVM.Framework.Binding.HelperNamespace" || IsOfDefaultParameterType(context, ss) : true);

        /// <summary>
        /// A method's display string, held in Description, begins with its declaring type's full
        /// name. A match against a default extension parameter's type name therefore marks a member
        /// of that parameter's type. An empty Description, or a missing configuration, yields
        /// false.
        /// </summary>
        private static bool IsOfDefaultParameterType(DothtmlEditorContext context, SuggestedSymbolInfo ss)
        {
            if (string.IsNullOrEmpty(ss.Description))
            {
                return false;
            }
            var defaultExtensionParameters = context.Configuration?.Markup?.DefaultExtensionParameters;
            return defaultExtensionParameters?
                .Where(e => !string.IsNullOrEmpty(e?.ParameterType?.FullName))
                .Any(e => ss.Description.StartsWith(e.ParameterType.FullName)) == true;
        }
        /// <summary>
        /// Drops global suggestions that are namespaces, types or aliases. Global parameters and
        /// data context members stay, as do all non-global suggestions.
        /// </summary>
        public static IEnumerable<SuggestedSymbolInfo> FilterGlobalNamespacesTypesKeywords(this IEnumerable<SuggestedSymbolInfo> suggestedSymbols)
            => suggestedSymbols.Where(ss => !ss.IsGlobal || (ss.SymbolKind != SymbolKind.Namespace && ss.SymbolKind != SymbolKind.NamedType && ss.SymbolKind != SymbolKind.Alias));

        /// <summary>
        /// Drops parameter suggestions built from an InjectedServiceExtensionParameter.
        /// </summary>
        public static IEnumerable<SuggestedSymbolInfo> FilterInjectedServices(this IEnumerable<SuggestedSymbolInfo> suggestedSymbols)
            => suggestedSymbols.Where(ss => !ss.IsInjectedService);

        /// <summary>
        /// Hides members that every object inherits, such as ToString or GetHashCode, unless their
        /// names are in whitelistedMembers.
        /// </summary>
        public static IEnumerable<SuggestedSymbolInfo> FilterObjectMembers(this IEnumerable<SuggestedSymbolInfo> suggestedSymbols, IEnumerable<string> whitelistedMembers) =>
            FilterTypeMembers(suggestedSymbols, typeof(object), whitelistedMembers);

        /// <summary>
        /// Same as FilterObjectMembers, but for the members reflection reports on System.Enum.
        /// </summary>
        public static IEnumerable<SuggestedSymbolInfo> FilterEnumMembers(this IEnumerable<SuggestedSymbolInfo> suggestedSymbols, IEnumerable<string> whitelistedMembers) =>
            FilterTypeMembers(suggestedSymbols, typeof(Enum), whitelistedMembers);

        /// <summary>
        /// A suggestion passes if it was listed for typeToFilter itself, if its name is not a
        /// public member of typeToFilter, or if it is whitelisted. ContainingTypeFullName is the
        /// inspected type, not the declaring one. Example: ToString on a user view model is
        /// removed, while ToString listed on object itself is kept.
        /// </summary>
        private static IEnumerable<SuggestedSymbolInfo> FilterTypeMembers(this IEnumerable<SuggestedSymbolInfo> suggestedSymbols, Type typeToFilter, IEnumerable<string> whitelistedMembers)
        {
            var blacklist = typeToFilter.GetMembers().Select(m => m.Name);
            return suggestedSymbols.Where(symbol =>
                symbol.ContainingTypeFullName == typeToFilter.FullName ||
                !blacklist.Contains(symbol.Name) || whitelistedMembers.Contains(symbol.Name));
        }

        /// <summary>
        /// Only suggestions whose AllowBinding is true survive. Suggestions that never set it, such
        /// as parameters, aliases and namespaces, are dropped.
        /// </summary>
        public static IEnumerable<SuggestedSymbolInfo> FilterNonBindable(this IEnumerable<SuggestedSymbolInfo> suggestedSymbols)
            => suggestedSymbols.Where(s => s.AllowBinding == true);

        /// <summary>
        /// Applies only to suggestions flagged as members of a DotVVM view model type. It removes
        /// those whose names match IDotvvmViewModel's public members.
        /// </summary>
        public static IEnumerable<SuggestedSymbolInfo> FilterDotvvmMembers(this IEnumerable<SuggestedSymbolInfo> suggestedSymbols)
        {
            var blacklist = typeof(IDotvvmViewModel).GetMembers().Select(m => m.Name);
            return suggestedSymbols.Where(suggestion =>
                !suggestion.IsOnDotvvmViewModelType ||
                !blacklist.Contains(suggestion.Name));
        }

        /// <summary>
        /// Removes members marked EditorBrowsable with a single constructor argument of 1, which is
        /// EditorBrowsableState.Never. Members marked Always (0) or Advanced (2) stay.
        /// </summary>
        public static IEnumerable<SuggestedSymbolInfo> FilterEditorBrowsableAttributes(this IEnumerable<SuggestedSymbolInfo> suggestedSymbols)
            => suggestedSymbols.Where(ss =>
                !ss.MemberAttributes.Any(a =>
                    a.AttributeClass.ToDisplayString() == typeof(System.ComponentModel.EditorBrowsableAttribute).FullName &&
                    a.ConstructorArguments.Count(aa => (int)aa.Value == 1) == 1));

        /// <summary>
        /// Matches string properties whose containing type passes TestResourceType, which is the
        /// shape of a generated resource class's localized strings.
        /// </summary>
        static bool IsResourceClass(ISymbol symbol) => symbol.Kind == SymbolKind.Property &&
            symbol.CastTo<IPropertySymbol>().Type.FullName().Equals("System.String") &&
            symbol.CastTo<IPropertySymbol>().ContainingType.Apply(TestResourceType);

        /// <summary>
        /// Returns true when any name produced by BaseTypes() is IDotvvmViewModel or
        /// DotvvmViewModelBase. A null type yields false, as it does for the data context
        /// suggestions when no context type exists.
        /// </summary>
        private static bool TestViewModelStandardBases(ITypeSymbol? symbol)
        {
            if (symbol != null)
            {
                return symbol
                    .BaseTypes()
                    .Select(bt => bt.FullName())
                    .Intersect(new List<string> { typeof(IDotvvmViewModel).FullName!, typeof(DotvvmViewModelBase).FullName! }).Any();
            }

            return false;
        }

        /// <summary>
        /// A named type counts as a resource class when its own or its base types' members include
        /// a public ResourceManager property. The true argument asks for the static-context member
        /// set, as GetCompletionsForType does with isInStaticContext.
        /// </summary>
        static bool TestResourceType(ISymbol symbol) => symbol.Kind == SymbolKind.NamedType &&
                                                        symbol.CastTo<INamedTypeSymbol>().BaseTypeAndSelfPublicMembers(true)
                                                            .Any(IsResourceManagerProperty);

        /// <summary>
        /// The property must be public, named exactly ResourceManager, and of type
        /// System.Resources.ResourceManager.
        /// </summary>
        static bool IsResourceManagerProperty(ISymbol s) =>
            s.DeclaredAccessibility == Accessibility.Public && s.Kind == SymbolKind.Property && s.Name == "ResourceManager" && s.CastTo<IPropertySymbol>().Type.ToDisplayString()
                .Equals("System.Resources.ResourceManager");

        /// <summary>
        /// Grouping by Namespace removes duplicate configured imports. A name that finds no symbol,
        /// or finds one that is not a namespace, becomes null and is dropped. The public members of
        /// each remaining namespace are flattened into one list.
        /// </summary>
        private static IEnumerable<SuggestedSymbolInfo> GetDefaultImportedNamespaces(DothtmlEditorContext context)
        {
            var profiled = Profiler.Track(() =>
            {
                var nameSpaceImports = context.Configuration?.Markup?.ImportedNamespaces;
                // The profiled result is empty when no imports are configured.
                if (nameSpaceImports is null) return Enumerable.Empty<SuggestedSymbolInfo>();

                return nameSpaceImports.GroupBy(i => i.Namespace) // Distinct namespaces
                    .Select(i => context.ControlResolver.TypeFinder.FindSymbol(i.Key) as INamespaceSymbol)
                    .Where(n => n is object) // Get only existing namespaces
                    .SelectMany(GetCompletionsForNamespace).ToList();
            },nameof(GetDefaultImportedNamespaces));
            return profiled;
        }

        /// <summary>
        /// Members sharing a name merge into one suggestion whose Description joins their display
        /// strings. Example: System.Action and System.Action&lt;T&gt; both have the Name Action, so
        /// they become one Action entry. SymbolKind and IsResourceClass come from the first member
        /// of the group.
        /// </summary>
        private static IEnumerable<SuggestedSymbolInfo> GetCompletionsForNamespace(INamespaceSymbol @namespace)
            => Profiler.Track(() =>
            {
                return @namespace.GetMembers()
                .Where(s => s.DeclaredAccessibility == Accessibility.Public && s.CanBeReferencedByName)
                .GroupBy(m => m.Name)
                .Select(group => new SuggestedSymbolInfo
                {
                    Name = group.Key,
                    Description = string.Join(", ", group.Select(m => m.ToDisplayString())),
                    SymbolKind = group.First().Kind,
                    IsResourceClass = TestResourceType(group.FirstOrDefault())
                }).ToList();
            },nameof(GetCompletionsForNamespace));

        /// <summary>
        /// Overloads merge by name, so two Save methods give one Save suggestion. Its ResultType,
        /// attributes and AllowBinding come only from the first overload. A null type yields an
        /// empty list rather than an exception.
        /// </summary>
        private static IEnumerable<SuggestedSymbolInfo> GetCompletionsForType(ITypeSymbol type, bool isInStaticContext = false)
            => Profiler.Track(() =>
            {
                return type?.BaseTypeAndSelfPublicMembers(isInStaticContext).GroupBy(m => m.Name).Select(group => new SuggestedSymbolInfo
                {
                    Name = group.Key,
                    Description = string.Join(", ", group.Select(m => m.ToDisplayString())),
                    SymbolKind = group.First().Kind,
                    IsOnDotvvmViewModelType = TestViewModelStandardBases(type),
                    IsResourceClass = TestResourceType(group.FirstOrDefault()),
                    IsResourceStringProperty = IsResourceClass(group.FirstOrDefault()),
                    AllowBinding = DecideAllowBinding(group.FirstOrDefault()),
                    ResultType = GetResultType(group.FirstOrDefault()),
                    MemberAttributes = group.FirstOrDefault().GetAttributes(),
                    ContainingTypeFullName = type.FullName()
                }).ToList() ?? Enumerable.Empty<SuggestedSymbolInfo>();
            },nameof(GetCompletionsForType));

        /// <summary>
        /// Re-reads the binding under the cursor and keeps the local parameters that pass the
        /// version and advice checks. They are offered as global fields with Priority 4, and the
        /// Description is ??? when a parameter's type is unknown. Null BindingLocalParameters gives
        /// an empty result.
        /// </summary>
        private static async Task<IEnumerable<SuggestedSymbolInfo>> GetGlobalParameterSuggestions(DothtmlEditorContext context, Version dotvvmVersion)
        {
            return await Profiler.TrackAsync(async () =>
            {
                var bindingLocalParameters = (await context.GetCurrentDesignTimeBinding()).BindingLocalParameters;
                var currentParameters = bindingLocalParameters?
                    .Where(p => IsExtensionParameterSupportedByProjectDotvvmVersion(dotvvmVersion, p))
                    .Where(IsExtensionParameterAdvisedToUse)
                    .Select(p => new SuggestedSymbolInfo
                    {
                        Name = p.Name,
                        Description = p.Type == null ? "???" : p.Type.ToDisplayString(),
                        SymbolKind = SymbolKind.Field,
                        IsOnDotvvmViewModelType = false,
                        IsDotvvmParameter = true,
                        IsGlobal = true,
                        Priority = 4,
                        ResultType = p.Type,
                        IsInjectedService = p.OriginalExtensionParameter is InjectedServiceExtensionParameter
                    }).ToList();
                return currentParameters ?? Enumerable.Empty<SuggestedSymbolInfo>();
            }, nameof(GetGlobalParameterSuggestions));
        }

        /// <summary>
        /// Lists members of the default binding parameter's type, the current data context, as
        /// global suggestions with Priority 3. A missing context type yields no suggestions, since
        /// GetCompletionsForType returns empty for null.
        /// </summary>
        private static IEnumerable<SuggestedSymbolInfo> GetGlobalContextTypeSuggestions(DesignTimeBinding binding)
            => Profiler.Track(() =>
            {
                var contextType = binding.DefaultBindingLocalParameter?.Type;
                return GetCompletionsForType(contextType)
                    .Select(s => new SuggestedSymbolInfo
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
                    }).ToList();
            },nameof(GetGlobalContextTypeSuggestions));

        /// <summary>
        /// Each alias becomes a Priority 2 Alias suggestion. Import aliases are described as "name
        /// alias" and the others as "name keyword".
        /// </summary>
        private static IEnumerable<SuggestedSymbolInfo> GetGlobalAliasesSuggestions(DesignTimeBinding binding, DesignTimeBindingTypeResolver bindingResolver)
            => Profiler.Track(() =>
            {
                return bindingResolver.GetAllAliases(binding)
                    .Select(a => new SuggestedSymbolInfo
                    {
                        Name = a.Name,
                        Description = a.Name + " " + (a.IsImport ? "alias" : "keyword"),
                        SymbolKind = SymbolKind.Alias,
                        IsImportAlias = a.IsImport,
                        IsGlobal = true,
                        Priority = 2
                    }).ToList();
            },nameof(GetGlobalAliasesSuggestions));

        /// <summary>
        /// Parameters typed as DotvvmView are hidden from suggestions.
        /// </summary>
        private static bool IsExtensionParameterAdvisedToUse(BindingLocalParameter bindingLocalParameter)
        {
            if (bindingLocalParameter.Type?.ToDisplayString() == typeof(DotvvmView).FullName)
            {
                return false;
            }
            if (bindingLocalParameter.Name == "_parent0" || bindingLocalParameter.Name == "_parent1")
            {
                return false;// controls do not have access to parent unless it was present in binding resolution.
            }
            return true;
        }
        /// <summary>
        /// Parameters that are not extension parameters always pass. For projects below 2.0.0, the
        /// six listed extension parameter kinds are hidden. Example: version 1.1.0 hides injected
        /// services, while 2.0.0 is not less than the test version and shows them.
        /// </summary>
        private static bool IsExtensionParameterSupportedByProjectDotvvmVersion(System.Version dotvvmVersion, BindingLocalParameter bindingLocalParameter)
        {
            if (!bindingLocalParameter.IsExtensionParameter) return true;
            var testVersion = new Version(2, 0, 0);
            if (dotvvmVersion < testVersion)
            {
                var originalExtensionParameter = bindingLocalParameter.OriginalExtensionParameter;
                if (originalExtensionParameter is InjectedServiceExtensionParameter
                    || originalExtensionParameter is BindingCollectionInfoExtensionParameter
                    || originalExtensionParameter is CurrentCollectionIndexExtensionParameter
                    || originalExtensionParameter is CurrentMarkupControlExtensionParameter
                    || originalExtensionParameter is BindingPageInfoExtensionParameter
                    || originalExtensionParameter is DotVVM.Framework.Configuration.RestApiRegistrationHelpers.ApiExtensionParameter) return false;
            }

            return true;
        }

        public static async Task<IEnumerable<SuggestedSymbolInfo>> GetGlobalImportedNamespacesSuggestionsAsync(DothtmlEditorContext context)
        {
            return await Profiler.TrackAsync(async () =>
            {
                return ((await context.DesignTimeTree.GetImportDirectivesAsync())
                    .Where(id => !id.HasAlias && !id.HasError && id.IsNamespace)
                    .SelectMany(id => id.ResultSymbol.CastTo<INamespaceSymbol>().GetMembers()).OfType<INamespaceOrTypeSymbol>()
                    .Where(s => s.DeclaredAccessibility == Accessibility.Public && s.CanBeReferencedByName))
                    .GroupBy(m => m.Name)
                    .Select(group => new SuggestedSymbolInfo
                    {
                        Name = group.Key,
                        Description = string.Join(", ", group.Select(m => m.ToDisplayString())),
                        SymbolKind = group.First().Kind,
                        IsGlobal = true,
                        Priority = 1
                    }).ToList();
            },nameof(GetGlobalImportedNamespacesSuggestionsAsync));
        }

        /// <summary>
        /// Collects top-level namespaces from every project in the Roslyn solution and merges them
        /// by name. A System namespace found in three projects becomes one Priority 0 suggestion.
        /// </summary>
        public static async Task<IEnumerable<SuggestedSymbolInfo>> GetGlobalNamespaceSuggestionsAsync(DothtmlEditorContext context)
        {
            using(Profiler.Track())
            {
                return (await context.RoslynSolution.Projects.SelectManyAsync(SelectProjectNamespacesAsync))
                .GroupBy(m => m.Name)
                .Select(group => new SuggestedSymbolInfo
                {
                    Name = group.Key,
                    Description = string.Join(", ", group.Select(m => m.ToDisplayString())),
                    SymbolKind = group.First().Kind,
                    IsGlobal = true,
                    Priority = 0
                }).ToList();
            }
        }

        /// <summary>
        /// Every selector task is started before any is awaited, so project compilations are
        /// requested concurrently. Task.WhenAll returns results in source order, so the flattened
        /// list keeps project order. If any task fails, the exception surfaces at the await.
        /// </summary>
        public static async Task<IEnumerable<TResult>> SelectManyAsync<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, Task<IEnumerable<TResult>>> selector)
        {
            var projects = new List<Task<IEnumerable<TResult>>>();
            foreach (var project in source)
            {
                projects.Add(selector.Invoke(project));
            }
            var completions = await Task.WhenAll(projects);
            var result = new List<TResult>();
            foreach (var completionList in completions)
            {
                foreach (var completion in completionList)
                {
                    result.Add(completion);
                }
            }
            return result;
        }

        /// <summary>
        /// Maps a symbol to the type it produces: a type yields itself, a method its return type,
        /// and properties, fields, locals and parameters their declared type. Namespaces, events
        /// and other kinds yield null, so SetMatchPriority leaves their MatchPriority unchanged.
        /// </summary>
        public static ITypeSymbol? GetResultType(this ISymbol symbol)
        {

            switch (symbol)
            {
                case ITypeSymbol type:
                    return type;
                case IPropertySymbol property:
                    return property.Type;
                case IFieldSymbol field:
                    return field.Type;
                case IMethodSymbol method:
                    return method.ReturnType;
                case ILocalSymbol local:
                    return local.Type;
                case IParameterSymbol parameterSymbol:
                    return parameterSymbol.Type;
                default:
                    return null;
            }




        }

        /// <summary>
        /// A null project, or one whose compilation cannot be produced, contributes nothing. Only
        /// public, nameable namespaces directly under the global namespace are returned.
        /// </summary>
        private static async Task<IEnumerable<INamespaceOrTypeSymbol>> SelectProjectNamespacesAsync(Project p)
        {
            if (p == null) return Enumerable.Empty<INamespaceOrTypeSymbol>();
            var compilation = await p.GetCompilationAsync();

            if (compilation == null) return Enumerable.Empty<INamespaceOrTypeSymbol>();
            return compilation.GlobalNamespace?.GetMembers()?
                .Where(s => s.IsNamespace && s.DeclaredAccessibility == Accessibility.Public && s.CanBeReferencedByName);
        }

        /// <summary>
        /// Decides which members can appear in a binding. Methods, types and other symbols that are
        /// neither properties nor fields always return true.
        /// </summary>
        private static bool DecideAllowBinding(ISymbol symbol)
        {
            if (symbol.As<IPropertySymbol>() is IPropertySymbol property)
            {
                // True when the property carries BindAttribute with exactly one argument, of type
                // Direction, equal to Direction.None.
                var partOfViewModel = property.GetAttributes().Where(a => a.AttributeClass.ToDisplayString() == typeof(BindAttribute).ToString())
                    .Where(a => a.ConstructorArguments.Count() == 1)
                    .Any(a => a.ConstructorArguments.Single().Type.ToDisplayString() == typeof(Direction).ToString()
                              && (Direction)a.ConstructorArguments.Single().Value! == Direction.None);
                // True when the property carries JsonIgnoreAttribute.
                var serialized = property.GetAttributes().Any(a =>
                    a.AttributeClass.ToDisplayString() == typeof(JsonIgnoreAttribute).ToString());

                // A property is bindable only when it has neither Bind(Direction.None) nor
                // JsonIgnore.
                return !partOfViewModel && !serialized;
            }

            // Fields are bindable only as enum members. Ordinary fields and fields without a
            // containing type return false.
            if (symbol is IFieldSymbol field)
            {
                if (field.ContainingType == null) return false;
                return field.ContainingType.TypeKind == TypeKind.Enum;
            }
            return true;
        }
    }
}
