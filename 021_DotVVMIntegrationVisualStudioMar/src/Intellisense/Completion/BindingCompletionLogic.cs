/*
 * Builds IntelliSense completion lists for the binding expression under the cursor in a DotHTML
 * editor. GetAllSuggestions takes the Roslyn compilation from the design-time binding type
 * resolver and finds the completion target at the cursor. A namespace or type target yields that
 * symbol's public members. A bare identifier yields one merged list of binding parameters, root
 * namespaces from the solution, members of the scope type, aliases and members of imported
 * namespaces. Each source sets its own Priority, and SetMatchPriority then marks suggestions whose
 * result type fits the property being set; the Filter extension methods let callers narrow the
 * list further.
 */
using DotVVM.Framework.Binding;
using DotVVM.Framework.ViewModel;
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.CSharp;
using DotVVM.Framework.Controls;
using Microsoft.CodeAnalysis.Text;
using System.Collections.Immutable;
using DotVVM.Framework.ViewModel.Validation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using System.Collections;
using System.Reflection;
using System.Collections.Concurrent;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion
{
    public static class BindingCompletionLogic
    {
        /// <summary>
        /// The binding resolver and its compilation are reached through null-conditional chains, so
        /// a tree with no resolver simply produces no suggestions.
        /// </summary>
        public static IEnumerable<SuggestedSymbolInfo> GetAllSuggestions(DothtmlEditorContext context)
        {
            var currentBinding = context.GetCurrentDesignTimeBinding();
            var bindingResolver = context.DesignTimeTree.TreeResolver?.BindingRegistry.BindingTypeResolver;
            var compilation = bindingResolver?.Compilation;

            // Without a current binding there is nothing to complete, and without a compilation no
            // symbol can be resolved, so both cases give an empty list.
            if (currentBinding == null || compilation == null) return Enumerable.Empty<SuggestedSymbolInfo>();

            var resolvedSymbol = currentBinding.GetCompletionTarget(compilation, context.CursorPosition);

            // A target that resolves to a namespace or type (for example the left side of
            // "System." when the cursor is after the dot) lists that symbol's members;
            // InStaticContext decides whether the static or the instance members of a type are
            // listed.
            if (resolvedSymbol.Symbol?.As<INamespaceOrTypeSymbol>() is INamespaceOrTypeSymbol symbol)
                return GetNamespaceOrTypeSuggestions(resolvedSymbol.InStaticContext, symbol).SetMatchPriority(currentBinding);

            // When the cursor is not after a member access, every globally visible name is
            // offered, gathered from five sources.
            if (!resolvedSymbol.IsMemberAccess)
                return
                    GetGlobalParameterSuggestions(context)
                    .Concat(GetGlobalNamespaceSuggestions(context))
                    .Concat(GetGlobalContextTypeSuggestions(currentBinding))
                    .Concat(GetGlobalAliasesSuggestions(currentBinding, bindingResolver))
                    .Concat(GetGlobalImportedNamespacesSuggestions(context)).SetMatchPriority(currentBinding);

            // A member access whose target is not a namespace or type gives no suggestions from
            // this method.
            return Enumerable.Empty<SuggestedSymbolInfo>();
        }

        /// <summary> When there is a preferred type in the binding, symbols which might match this type will be highlighted </summary>
        public static IEnumerable<SuggestedSymbolInfo> SetMatchPriority(this IEnumerable<SuggestedSymbolInfo> symbols, DesignTimeBinding binding)
        {
            // The preferred type is the type of the property being set; it is null when the
            // binding's parent is not a property setter.
            var propertyType = binding.Parent.As<DesignTimePropertySetter>()?.Property?.PropertyType;
            return symbols.Select(s =>
            {
                // Suggestions without a ResultType keep their current MatchPriority. Others get 5
                // when their type is assignable to the property type and 0 otherwise, which
                // includes every case where the property type is unknown. The same objects are
                // changed and returned, and this happens again on each enumeration.
                if (s.ResultType != null)
                    s.MatchPriority = propertyType?.IsAssignableFrom(new DesignTimeTypeDescriptor(s.ResultType)) == true ? 5 : 0;
                return s;
            });
        }

        public static IEnumerable<SuggestedSymbolInfo> GetNamespaceOrTypeSuggestions(bool isInStaticContext, INamespaceOrTypeSymbol targetType)
        {
            // A symbol that is not a type is treated as a namespace.
            if (!targetType.IsType)
                return GetCompletionsForNamespace(targetType.CastTo<INamespaceSymbol>());
            else
                return GetCompletionsForType(targetType.CastTo<ITypeSymbol>(), isInStaticContext);
        }

        public static IEnumerable<SuggestedSymbolInfo> FilterMethodMembers(this IEnumerable<SuggestedSymbolInfo> suggestedSymbols)
        {
            return suggestedSymbols.Where(ss => ss.SymbolKind != SymbolKind.Method);
        }

        /// <summary>
        /// Used when a particular member cannot be called. Namespaces, types and keywords cannot be called most of the time. They are removed from
        /// intellisense suggestions using this method when a method is expected.
        /// </summary>
        public static IEnumerable<SuggestedSymbolInfo> FilterGlobalNamespacesTypesKeywords(this IEnumerable<SuggestedSymbolInfo> suggestedSymbols)
        {
            return suggestedSymbols.Where(ss =>
            {
                // Only global suggestions are dropped, so a type or namespace reached through
                // member access stays in the list.
                if (ss.IsGlobal && (ss.SymbolKind == SymbolKind.NamedType || ss.SymbolKind == SymbolKind.Namespace || ss.SymbolKind == SymbolKind.Alias))
                    return false;
                return true;
            });
        }

        public static IEnumerable<SuggestedSymbolInfo> FilterObjectMembers(this IEnumerable<SuggestedSymbolInfo> suggestedSymbols)
        {
            // The names of all public members of System.Object, such as ToString, Equals,
            // GetHashCode and GetType. Any suggestion with one of these names is removed, whatever
            // type it comes from.
            var blacklist = typeof(object).GetMembers().Select(m => m.Name);
            return suggestedSymbols.Where(symbol => !blacklist.Contains(symbol.Name));
        }

        public static IEnumerable<SuggestedSymbolInfo> FilterNonBindable(this IEnumerable<SuggestedSymbolInfo> suggestedSymbols)
        {
            return suggestedSymbols.Where(s => s.AllowBinding);
        }

        public static IEnumerable<SuggestedSymbolInfo> FilterDotvvmMembers(this IEnumerable<SuggestedSymbolInfo> suggestedSymbols)
        {
            // this filter is needed only for methods on main ViewModel class and properties
            var blacklist = typeof(IDotvvmViewModel).GetMembers().Select(m => m.Name);
            // Only suggestions flagged as members of a DotVVM view-model type are checked against
            // the IDotvvmViewModel member names; every other suggestion passes.
            return suggestedSymbols.Where(suggestion => !suggestion.IsOnDotvvmViewModelType || !blacklist.Contains(suggestion.Name));
        }

        static bool IsResourceClass(ISymbol symbol)
        {
            // A resource string property is a property of type System.String whose containing type
            // is passed to TestResourceType.
            return symbol.Kind == SymbolKind.Property && symbol.CastTo<IPropertySymbol>().Type.FullName().Equals("System.String") &&
                symbol.CastTo<IPropertySymbol>().ContainingType.Apply(TestResourceType);
        }

        static bool TestViewModelStandardBases(ITypeSymbol symbol)
        {
            // A null type counts as having no view-model base.
            if (symbol == null) return false;
            // True when any base type's full name matches IDotvvmViewModel or DotvvmViewModelBase.
            return symbol.BaseTypes().Select(bt => bt.FullName()).Intersect(new List<string>() { typeof(IDotvvmViewModel).FullName, typeof(DotvvmViewModelBase).FullName }).Any();
        }

        static bool TestResourceType(ISymbol symbol)
        {
            // A resource class is a named type that has, among its own or inherited public members
            // listed with the static flag set, a property accepted by IsResourceManagerProperty.
            return symbol.Kind == SymbolKind.NamedType &&
                symbol.CastTo<INamedTypeSymbol>()
                    .BaseTypeAndSelfPublicMembers(true)
                    .Any(IsResourceManagerProperty);
        }

        /// <summary>
        /// The property type is matched by its display string, so only a public property named
        /// exactly ResourceManager of type System.Resources.ResourceManager qualifies.
        /// </summary>
        static bool IsResourceManagerProperty(ISymbol s) => s.DeclaredAccessibility == Accessibility.Public &&
                s.Kind == SymbolKind.Property && s.Name == "ResourceManager" &&
                s.CastTo<IPropertySymbol>().Type.ToDisplayString().Equals("System.Resources.ResourceManager");

        static IEnumerable<SuggestedSymbolInfo> GetCompletionsForNamespace(INamespaceSymbol @namespace)
        {
            // Members are grouped by name, so types with the same name but different generic
            // arity, such as Action and Action<T>, become one suggestion. The description joins
            // all their display strings, and the kind comes from the first member.
            return from m in @namespace.GetMembers()
                   where m.DeclaredAccessibility == Accessibility.Public && m.CanBeReferencedByName
                   group m by m.Name into g
                   select new SuggestedSymbolInfo
                   {
                       Name = g.Key,
                       Description = string.Join(", ", g.Select(m => m.ToDisplayString())),
                       SymbolKind = g.First().Kind,
                       IsResourceClass = TestResourceType(g.FirstOrDefault())
                   };
        }

        /// <summary>
        /// A null type gives an empty sequence. Overloads are grouped into one entry by name, and
        /// every flag except IsOnDotvvmViewModelType, which depends only on the containing type, is
        /// computed from the first member of the group.
        /// </summary>
        static IEnumerable<SuggestedSymbolInfo> GetCompletionsForType(ITypeSymbol type, bool isInStaticContext = false)
            => type?.BaseTypeAndSelfPublicMembers(isInStaticContext).GroupBy(m => m.Name, m => m).Select(g => new SuggestedSymbolInfo
            {
                Name = g.Key,
                Description = string.Join(", ", g.Select(m => m.ToDisplayString())),
                SymbolKind = g.First().Kind,
                IsOnDotvvmViewModelType = TestViewModelStandardBases(type),
                IsResourceClass = TestResourceType(g.FirstOrDefault()),
                IsResourceStringProperty = IsResourceClass(g.FirstOrDefault()),
                AllowBinding = DecideAllowBinding(g.FirstOrDefault()),
                ResultType = GetResultType(g.FirstOrDefault())
            })
            ?? Enumerable.Empty<SuggestedSymbolInfo>();

        /// <summary>
        /// Gets suggestions for parameters available in the current binding, as well as special syntax elements that are globally available
        /// </summary>
        static IEnumerable<SuggestedSymbolInfo> GetGlobalParameterSuggestions(DothtmlEditorContext context)
        {
            // Parameters with an unknown type are included with the description "???" and a null
            // ResultType, so SetMatchPriority leaves their MatchPriority as it is. Priority 4 is
            // the highest of the global sources.
            return context.GetCurrentDesignTimeBinding()
                .GetParameters(provideUnknownTypeParameters: true)
                .Select(p => new SuggestedSymbolInfo
                {
                    Name = p.Key,
                    Description = p.Value == null ? "???" : p.Value.ToDisplayString(),
                    SymbolKind = SymbolKind.Field,
                    IsOnDotvvmViewModelType = false,
                    IsDotvvmParameter = true,
                    IsGlobal = true,
                    Priority = 4,
                    ResultType = p.Value,
                });
        }

        static IEnumerable<SuggestedSymbolInfo> GetGlobalContextTypeSuggestions(DesignTimeBinding binding)
        {
            // Members of the binding's scope type are offered as global names with priority 3.
            // Only the fields listed here are copied from each suggestion, and IsGlobal is set to
            // true.
            return GetCompletionsForType(binding.GetScopeParameterType()).Select(s => new SuggestedSymbolInfo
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
            });
        }

        static IEnumerable<SuggestedSymbolInfo> GetGlobalAliasesSuggestions(DesignTimeBinding binding, DesignTimeBindingTypeResolver bindingResolver)
        {
            // The description marks import aliases; for example, an import alias named "x" reads
            // "x alias", and any other alias reads "x keyword". No ResultType is set, so
            // SetMatchPriority leaves these suggestions unchanged.
            return bindingResolver.GetAllAliases(binding).Select(a => new SuggestedSymbolInfo
            {
                Name = a.Name,
                Description = $"{a.Name} {(a.IsImport ? "alias" : "keyword")}",
                SymbolKind = SymbolKind.Alias,
                IsImportAlias = a.IsImport,
                IsGlobal = true,
                Priority = 2,
            });
        }

        public static IEnumerable<SuggestedSymbolInfo> GetGlobalImportedNamespacesSuggestions(DothtmlEditorContext context)
        {
            // Only import directives with no alias, no error and a namespace target are used. The
            // public, name-referenceable namespaces and types inside them are grouped by name and
            // given priority 1.
            return from m in context.DesignTimeTree.ImportDirectives.Where(id => !id.HasAlias && !id.HasError && id.IsNamespace).SelectMany(id => id.ResultSymbol.CastTo<INamespaceSymbol>().GetMembers()).OfType<INamespaceOrTypeSymbol>()
                   where m.DeclaredAccessibility == Accessibility.Public && m.CanBeReferencedByName
                   group m by m.Name into g
                   select new SuggestedSymbolInfo
                   {
                       Name = g.Key,
                       Description = string.Join(", ", g.Select(m => m.ToDisplayString())),
                       SymbolKind = g.First().Kind,
                       IsGlobal = true,
                       Priority = 1,
                   };
        }

        public static IEnumerable<SuggestedSymbolInfo> GetGlobalNamespaceSuggestions(DothtmlEditorContext context)
        {
            // Root-level namespaces from every project in the solution are grouped by name, so a
            // namespace declared in several projects appears once. Priority 0 is the lowest of the
            // global sources.
            return from m in context.RoslynSolution.Projects.SelectMany(SelectProjectNamespaces)
                   group m by m.Name into g
                   select new SuggestedSymbolInfo
                   {
                       Name = g.Key,
                       Description = string.Join(", ", g.Select(m => m.ToDisplayString())),
                       SymbolKind = g.First().Kind,
                       IsGlobal = true,
                       Priority = 0,
                   };
        }

        /// <summary>
        /// Gets the resulting type of given symbol.
        /// </summary>
        public static ITypeSymbol GetResultType(this ISymbol symbol)
        {
            // A type symbol returns itself, properties, fields, locals and parameters return their
            // declared type, and methods return their return type. Any other kind, such as a
            // namespace or an event, gives null.
            return symbol as ITypeSymbol
                ?? (symbol as IPropertySymbol)?.Type
                ?? (symbol as IFieldSymbol)?.Type
                ?? (symbol as IMethodSymbol)?.ReturnType
                ?? (symbol as ILocalSymbol)?.Type
                ?? (symbol as IParameterSymbol)?.Type;
        }

        static IEnumerable<INamespaceOrTypeSymbol> SelectProjectNamespaces(Project p)
        {
            if (p == null) return Enumerable.Empty<INamespaceOrTypeSymbol>();
            // Blocks on the asynchronous compilation until it completes; a project with no
            // compilation adds no namespaces.
            var compilation = p.GetCompilationAsync()?.Result;
            if (compilation == null) return Enumerable.Empty<INamespaceOrTypeSymbol>();
            return compilation.GlobalNamespace?.GetMembers()?.Where(s => s.IsNamespace && s.DeclaredAccessibility == Accessibility.Public && s.CanBeReferencedByName);
        }

        static bool DecideAllowBinding(ISymbol symbol)
        {
            // Symbols that are not properties can always be bound.
            var propertySymbol = symbol.As<IPropertySymbol>();
            if (propertySymbol == null) return true;

            // True when the property has a Bind attribute with a single constructor argument of
            // type Direction whose value is Direction.None. Attribute and argument types are
            // compared by their display strings.
            var invalidDirectionAttribute = propertySymbol.GetAttributes()
                                                .Where(a => a.AttributeClass.ToDisplayString() == typeof(BindAttribute).ToString())
                                                .Where(a => a.ConstructorArguments.Count() == 1)
                                                .Where(a => a.ConstructorArguments.Single().Type.ToDisplayString() == typeof(Direction).ToString())
                                                .Select(a => a.ConstructorArguments.Single().Value)
                                                .Any(v => (Direction)v == Direction.None);

            // A Newtonsoft.Json JsonIgnore attribute also makes the property unavailable for
            // binding.
            var jsonIgnoreAttribute = propertySymbol.GetAttributes().Any(a => a.AttributeClass.ToDisplayString() == typeof(Newtonsoft.Json.JsonIgnoreAttribute).ToString());

            return !invalidDirectionAttribute && !jsonIgnoreAttribute;
        }
    }
}
