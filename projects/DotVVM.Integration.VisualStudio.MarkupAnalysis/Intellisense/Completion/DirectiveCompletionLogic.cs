/*
 * Builds IntelliSense suggestions for dothtml directives. GetDirectiveCompletions resolves the
 * directive under the cursor against the design-time binding compilation. It then either lists
 * members of the namespace or type already typed, or merges global namespaces, aliases, imported
 * namespaces and property-initializer keywords. The extension filters narrow these suggestions by
 * symbol kind. A separate path scans the Roslyn workspace for declared types as
 * DirectiveCompletionData, then filters them by typed text, marks imported namespaces, restricts
 * them to markup controls, and ranks them by shared words with the view name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.SyntaxTreeMetadata;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion
{
    public static class DirectiveCompletionLogic
    {
        /// <summary>
        /// Returns an empty sequence when there is no directive of the given name at the cursor, no
        /// binding compilation, or the cursor sits where the directive allows no completion.
        /// </summary>
        public static async Task<IEnumerable<SuggestedSymbolInfo>> GetDirectiveCompletions<TDirective>
            (DothtmlEditorContext context, string directiveName)
            where TDirective : DesignTimeQualifiedNameDirective
        {
            var directive = await context.GetCurrentDesignTimeDirectiveAsync<TDirective>(directiveName);

            var compilation = context?.DesignTimeTree?.TreeResolver?.BindingRegistry?.BindingTypeResolver.Compilation;
            if (directive == null || compilation == null)
                return Enumerable.Empty<SuggestedSymbolInfo>();

            if (!directive.GetCompletionAllowed(context.CursorPosition))
                return Enumerable.Empty<SuggestedSymbolInfo>();

            // The target is the part of the qualified name before the cursor; when it resolves to
            // a namespace or type, only its members are offered.
            var completionTarget = directive.GetCompletionTarget(compilation, context.CursorPosition);
            var completionNamespaceOrType = completionTarget?.Symbol.As<INamespaceOrTypeSymbol>();

            if (completionNamespaceOrType == null)
            {
                // With nothing resolved and no member access, the user is at the start of a name,
                // so every top-level candidate is offered; after a dot that resolved to nothing,
                // nothing is offered.
                if (!completionTarget.IsMemberAccess)
                {
                    var globalNsSugestions = await BindingCompletionLogic.GetGlobalNamespaceSuggestionsAsync(context);
                    var globalAliases = GetGlobalAliasesSuggestions(context, directive);
                    var suggestions = Enumerable.Concat(globalNsSugestions, globalAliases);
                    var globalImportedNamespaces = await BindingCompletionLogic.GetGlobalImportedNamespacesSuggestionsAsync(context);

                    // Order of the result is global namespaces, aliases, globally imported
                    // namespaces, default imported namespaces, then true/false/null keywords for a
                    // property initializer.
                    return Enumerable.Concat(Enumerable.Concat(Enumerable.Concat(suggestions, globalImportedNamespaces), BindingCompletionLogic.GetDefaultImportedNamespaces(context)), GetPropertyInitializerCompletion(context, directive));
                }
                else
                {
                    return Enumerable.Empty<SuggestedSymbolInfo>();
                }
            }
            else
            {
                return BindingCompletionLogic.GetNamespaceOrTypeSuggestions(completionTarget.InStaticContext, completionNamespaceOrType);
            }
        }

        /// <summary>
        /// Only property directives get keyword suggestions, and only when the cursor is in an
        /// initializer with a known target type.
        /// </summary>
        private static List<SuggestedSymbolInfo> GetPropertyInitializerCompletion<TDirective>(DothtmlEditorContext context, TDirective directive)
            where TDirective : DesignTimeQualifiedNameDirective
        {
            if (!(directive is DesignTimePropertyDirective property))
                return new List<SuggestedSymbolInfo>();

            var targetPropertyType = property.GetIsInitializerCompletion(context.CursorPosition);
            if (targetPropertyType == null) return new List<SuggestedSymbolInfo>();
            // Comparing full names rather than type identity matches a design-time type of
            // System.Boolean against the runtime bool.
            if (targetPropertyType.FullName == typeof(bool).FullName)
            {
                return new List<string>() { "true", "false" }.Select(SuggestedSymbolInfo.FromKeyword).ToList();
            }
            var objectType = context?.TypeFinder?.FindType(typeof(object));
            // Any type assignable to object gets null offered; when the type finder cannot supply
            // object, no keyword is suggested.
            if (objectType != null && targetPropertyType.IsAssignableTo(objectType))
            {
                return new List<string>() { "null" }.Select(SuggestedSymbolInfo.FromKeyword).ToList();
            }
            return new List<SuggestedSymbolInfo>();
        }

        /// <summary>
        /// Aliases come from imports in the markup configuration plus the directive's own imports,
        /// kept only when they carry an alias and marked as import aliases, followed by every alias
        /// in the default identifier registry.
        /// </summary>
        public static List<SuggestedSymbolInfo> GetGlobalAliasesSuggestions(
            DothtmlEditorContext editorContext,
            DesignTimeQualifiedNameDirective directive
        )
        {
            var manuallyDeclaredAliases = editorContext.Configuration.Markup.ImportedNamespaces;
            var localAliases = directive.Imports;
            var importedAliases = Enumerable.Concat(manuallyDeclaredAliases, localAliases ?? Enumerable.Empty<NamespaceImport>());

            var suggestions = importedAliases
                .Where(i => i.HasAlias)
                .Select(i => new AliasInfo(i.Alias, IsImport: true))
                .Concat(IdentifierAliasRegistry.Default.AliasesList());

            return suggestions.Select(SuggestedSymbolInfo.FromAlias).ToList();
        }

        /// <summary>
        /// Import aliases are always removed. An import with an alias may target a type or
        /// namespace, so both kinds are kept; a plain import keeps namespaces only.
        /// </summary>
        public static async Task<IEnumerable<SuggestedSymbolInfo>> ApplyImportDirectiveFilter
            (this IEnumerable<SuggestedSymbolInfo> suggestions, DothtmlEditorContext context)
        {
            var importDirective = await context.GetCurrentDesignTimeDirectiveAsync<DesignTimeImportDirective>("import");
            suggestions = suggestions.FilterImportedAliases();
            suggestions = importDirective.HasAlias ? suggestions.FilterAllButTypesAndNamespaces() : suggestions.FilterAllButNamespaces();
            return suggestions;
        }

        public static IEnumerable<SuggestedSymbolInfo> FilterAllButNamespaces(this IEnumerable<SuggestedSymbolInfo> suggestedSymbols)
        {
            return suggestedSymbols.Where(s => s.SymbolKind == SymbolKind.Namespace);
        }

        public static IEnumerable<SuggestedSymbolInfo> FilterAllButTypesNamespacesAndAliases(this IEnumerable<SuggestedSymbolInfo> suggestedSymbols)
        {
            return suggestedSymbols.Where(s => s.SymbolKind == SymbolKind.Namespace ||
                s.SymbolKind == SymbolKind.NamedType || s.SymbolKind == SymbolKind.Alias);
        }

        public static IEnumerable<SuggestedSymbolInfo> FilterAllButTypesAndNamespaces(this IEnumerable<SuggestedSymbolInfo> suggestedSymbols)
        {
            return suggestedSymbols.Where(s => s.SymbolKind == SymbolKind.Namespace ||
                s.SymbolKind == SymbolKind.NamedType);
        }

        public static IEnumerable<SuggestedSymbolInfo> FilterImportedAliases(this IEnumerable<SuggestedSymbolInfo> suggestedSymbols)
        {
            return suggestedSymbols.Where(s => !s.IsImportAlias);
        }

        /// <summary>
        /// Walks every syntax tree in the workspace and yields one entry per declared class,
        /// struct, interface or record that has a symbol. Nested types are included, and partial
        /// types yield one entry per declaration. Returns empty when no workspace is attached.
        /// </summary>
        public static async Task<IEnumerable<DirectiveCompletionData>> GetTypeNameAssemblySuggestionsAsync(DothtmlEditorContext context)
        {
            if (context.RoslynWorkspace == null)
                return Enumerable.Empty<DirectiveCompletionData>();
            else
                return (await context.RoslynWorkspace.GetSyntaxTreesAsync())
                .SelectMany(i => i.Tree.GetRoot().DescendantNodes().OfType<TypeDeclarationSyntax>()
                    .Select(n => new { Symbol = i.SemanticModel.GetDeclaredSymbol(n), Compilation = i.Compilation, Node = n })
                    .Where(n => n.Symbol != null))
                .Select(t => new DirectiveCompletionData
                {
                    Name = t.Symbol.Name,
                    Namespace = t.Symbol.ContainingNamespace.ToString(),
                    Assembly = t.Compilation.AssemblyName,
                    IsMarkupControl = (t.Symbol as ITypeSymbol).BaseTypesAndSelf().Any(s => s.EqualTo(typeof(DotvvmMarkupControl))),
                    IsInterface = t.Node is InterfaceDeclarationSyntax,
                    IsStruct = t.Node is StructDeclarationSyntax
                });
        }

        /// <summary>
        /// The original sequence is returned unchanged when the current token is not text or the
        /// cursor is at its very start.
        /// </summary>
        public static IEnumerable<DirectiveCompletionData> FilterByTypedText(DothtmlEditorContext context, IEnumerable<DirectiveCompletionData> directiveCompletionData)
        {
            if (context.CurrentToken is null || context.CurrentToken.Type != DothtmlTokenType.Text ||
                context.CursorPosition == context.CurrentToken.StartPosition) return directiveCompletionData;
            // Only the text left of the cursor filters. Example: token "Sys.Te" starting at 10
            // with the cursor at 13 gives the filter "Sys".
            var nameFilter = new string(context.CurrentToken.Text.Take(context.CursorPosition - context.CurrentToken.StartPosition).ToArray());
            if (string.IsNullOrWhiteSpace(nameFilter)) return directiveCompletionData;
            // Case-insensitive prefix match against either the simple name or the full
            // namespace-qualified name.
            return directiveCompletionData.Where(w => 
                w.Name.StartsWith(nameFilter, StringComparison.OrdinalIgnoreCase) ||
                (w.Namespace + "." + w.Name).StartsWith(nameFilter, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Mutates the given items in place; a namespace matches only when it equals a trimmed
        /// import value exactly, case-sensitively.
        /// </summary>
        public static void EnhanceWithImports(DothtmlEditorContext context, IEnumerable<DirectiveCompletionData> directiveCompletionData, IEnumerable<DothtmlDirectiveNode> imports)
        {
            var importSet = new HashSet<string>(imports.Select(i => i.Value.Trim()));
            foreach(var directive in directiveCompletionData.Where(d => importSet.Contains(d.Namespace)))
            {
                directive.IsImported = true;
            }
        }

        public static IEnumerable<DirectiveCompletionData> SelectMarkupControls(DothtmlEditorContext context, IEnumerable<DirectiveCompletionData> directiveCompletionData)
        {
            // Restriction applies only inside a baseType directive; other directives get the input
            // back unchanged.
            var baseType = context.GetCurrentDirective();
            if (baseType?.Name == "baseType")
            {
                directiveCompletionData = directiveCompletionData.Where(t => t.IsMarkupControl).ToList();
            }

            return directiveCompletionData;
        }

        public static string ToCompletionString(this DirectiveCompletionData data)
        {
            return data.Name + " (in namespace " + data.Namespace + ")";
        }

        /// <summary>
        /// Imported types are described by their short name alone, because the namespace is already
        /// in scope.
        /// </summary>
        public static string ToDescriptionString(this DirectiveCompletionData data)
        {
            if (data.IsImported) {
                return data.Name;
            }
            return data.Namespace + "." + data.Name + ", " + data.Assembly;
        }

        /// <summary>
        /// Splits on a non-letter that follows a letter, dropping it, and at a lower-to-upper case
        /// change. Example: "MyPageView" gives My, Page, View; "App.Pages" gives App, Pages;
        /// "DotVVM" gives Dot, VVM. A non-letter that follows a non-letter stays in the next word,
        /// and trailing digits after letters are dropped, as "Page2" gives only Page.
        /// </summary>
        public static List<string> SplitToWords(string source)
        {
            int start = 0;
            List<string> result = new List<string>();
            for(int i = 0; i < source.Length; i++)
            {
                if(i > 0 && !char.IsLetter(source[i]) && char.IsLetter(source[i - 1]))
                {
                    if (start < i)
                    {
                        result.Add(source.Substring(start, i - start));
                    }
                    start = i + 1;
                }
                else if(i > 0 && char.IsLetter(source[i]) && char.IsLetter(source[i - 1]) 
                    && char.IsUpper(source[i]) && char.IsLower(source[i - 1]))
                {
                    if (start < i)
                    {
                        result.Add(source.Substring(start, i - start));
                    }
                    start = i;
                }
            }
            // Emits the final word, which no split point closes.
            if(start < source.Length)
            {
                result.Add(source.Substring(start, source.Length - start));
            }
            return result;
        }

        /// <summary>
        /// Score is the number of distinct words shared, compared case-sensitively, between the
        /// candidate's full name and the view name plus the preferred keywords. Example: namespace
        /// App.Pages, name HomePage, view HomePage gives Home and Page in common, so the score is
        /// 2.
        /// </summary>
        public static int GetPriority(this DirectiveCompletionData directiveCompletion, string viewName, params string[] preferedKeywords)
        {
            var originalWords = SplitToWords(directiveCompletion.Namespace + "." + directiveCompletion.Name);
            var splittedWords = SplitToWords(viewName);
            splittedWords.AddRange(preferedKeywords);
            var score = originalWords.Intersect(splittedWords).Count();
            return score;
        }
    }
}
