/*
 * Produces completion items for the values of dothtml directives. Import and service directives
 * are completed from Roslyn symbols. The text at the cursor is resolved against the binding
 * compilation, and either the global namespaces or the members of the resolved namespace or type
 * are suggested. Other directive values draw on every type declared in the workspace's syntax
 * trees. Callers can narrow that list with FilterByTypedText and SelectMarkupControls, render
 * items with ToCompletionString and ToDescriptionString, and rank them with GetPriority by the
 * words shared with the view's name.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Framework.Controls;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.SyntaxTreeMetadata;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion
{
    public static class DirectiveCompletionLogic
    {
        public static async Task<IEnumerable<SuggestedSymbolInfo>> GetImportDirectiveValueSuggestionsAsync(
            DothtmlEditorContext context)
        {
            var directive = await context.GetCurrentDesignTimeImportDirectiveAsync();
            // The compilation comes from the design-time tree's binding type resolver. Without it,
            // or without an import directive at the cursor, nothing is offered.
            var compilation = context?.DesignTimeTree.TreeResolver.BindingRegistry.BindingTypeResolver.Compilation;
            if (directive == null || compilation == null)
            {
                return Enumerable.Empty<SuggestedSymbolInfo>();
            }

            var completionTarget = directive.GetCompletionTarget(compilation, context.CursorPosition);
            var symbol = completionTarget.Symbol.As<INamespaceOrTypeSymbol>();

            // An unresolved name followed by member access, such as an unknown namespace with a
            // dot after it, has no members to list, so the result is empty. An unresolved name
            // without member access falls back to the global suggestions below.
            if (completionTarget.IsErrorSymbol && completionTarget.IsMemberAccess)
            {
                return Enumerable.Empty<SuggestedSymbolInfo>();
            }

            if (completionTarget.IsErrorSymbol && !completionTarget.IsMemberAccess)
            {
                // show all types
                return await BindingCompletionLogic.GetGlobalNamespaceSuggestionsAsync(context);
            }

            return BindingCompletionLogic.GetNamespaceOrTypeSuggestions(true, symbol);
        }

        public static async Task<IEnumerable<SuggestedSymbolInfo>> GetServiceInjectDirectiveValueCompletionsAsync(
            DothtmlEditorContext context)
        {
            var directive = await context.GetCurrentDesignTimeServiceInjectDirectiveAsync();

            var compilation = context.DesignTimeTree.TreeResolver.BindingRegistry.BindingTypeResolver.Compilation;
            if (directive == null || compilation == null)
            {
                return Enumerable.Empty<SuggestedSymbolInfo>();
            }
            // Differs from import completion in this one step: no type is suggested until the
            // directive has its name part.
            if (!directive.HasName)
            {
                return Enumerable.Empty<SuggestedSymbolInfo>();
            }

            var completionTarget = directive.GetCompletionTarget(compilation, context.CursorPosition);
            var symbol = completionTarget.Symbol.As<INamespaceOrTypeSymbol>();

            if (completionTarget.IsErrorSymbol && completionTarget.IsMemberAccess)
            {
                return Enumerable.Empty<SuggestedSymbolInfo>();
            }

            if (completionTarget.IsErrorSymbol && !completionTarget.IsMemberAccess)
            {
                // show all types
                return await BindingCompletionLogic.GetGlobalNamespaceSuggestionsAsync(context);
            }

            return BindingCompletionLogic.GetNamespaceOrTypeSuggestions(true, symbol);
        }

        public static async Task<IEnumerable<DirectiveCompletionData>> GetTypeNameAssemblySuggestionsAsync(
            DothtmlEditorContext context)
        {
            if (context.RoslynWorkspace == null)
            {
                return Enumerable.Empty<DirectiveCompletionData>();
            }
            // Each type declaration in each tree becomes one item, so a partial type declared in
            // several files appears several times. IsMarkupControl is true when the type or any of
            // its base types is DotvvmMarkupControl, and false when the symbol is not a type
            // symbol. The query after the await is lazy, so it is evaluated again every time the
            // result is enumerated.
            var viewModels =
                (await context.RoslynWorkspace.GetSyntaxTreesAsync())
                .SelectMany(i => i.Tree.GetRoot().DescendantNodes().OfType<TypeDeclarationSyntax>().Select(n => new
                {
                    Symbol = i.SemanticModel.GetDeclaredSymbol(n),
                    Compilation = i.Compilation,
                    Node = n
                }))
                .Where(n => n.Symbol != null)
                .Select(t => new DirectiveCompletionData
                {
                    Name = t.Symbol.Name,
                    Namespace = t.Symbol.ContainingNamespace.ToString(),
                    Assembly = t.Compilation.AssemblyName,
                    IsMarkupControl = (t.Symbol as ITypeSymbol)?.BaseTypesAndSelf().Any(s => s.EqualTo(typeof(DotvvmMarkupControl))) ?? false,
                    IsInterface = t.Node is InterfaceDeclarationSyntax,
                    IsStruct = t.Node is StructDeclarationSyntax
                });

            return viewModels;
        }

        /// <summary>
        /// Filters the list to only show types that match the current editing context.
        /// </summary>
        public static IEnumerable<DirectiveCompletionData> FilterByTypedText(
            DothtmlEditorContext context,
            IEnumerable<DirectiveCompletionData> directiveCompletionData)
        {
            // Nothing is filtered when there is no current token, the token is not text, or the
            // cursor sits at its start.
            if (context.CurrentToken == null || context.CurrentToken.Type != DothtmlTokenType.Text ||
                context.CursorPosition == context.CurrentToken.StartPosition)
            {
                return directiveCompletionData;
            }

            // The prefix is the token text up to the cursor. Example: token "HomeV" starting at 40
            // with the cursor at 44 gives "Home". That keeps HomeViewModel by its name, and any
            // type whose namespace-qualified name starts with "Home", ignoring case.
            var nameFilter = new string(context.CurrentToken.Text.Take(context.CursorPosition - context.CurrentToken.StartPosition).ToArray());
            if (string.IsNullOrWhiteSpace(nameFilter))
            {
                return directiveCompletionData;
            }

            // filter the results
            return directiveCompletionData.Where(w => w.Name.StartsWith(nameFilter, StringComparison.OrdinalIgnoreCase) || (w.Namespace + "." + w.Name).StartsWith(nameFilter, StringComparison.OrdinalIgnoreCase));
        }

        public static IEnumerable<DirectiveCompletionData> SelectMarkupControls(DothtmlEditorContext context, IEnumerable<DirectiveCompletionData> directiveCompletionData)
        {
            var name = context.GetCurrentDirective()?.Name;
            // Only the baseType directive narrows the list, to markup control types, and ToList
            // fixes that result so it is not recomputed on each enumeration. Any other directive
            // passes the input through unchanged.
            if (name == "baseType")
            {
                directiveCompletionData = directiveCompletionData.Where(t => t.IsMarkupControl).ToList();
            }
            return directiveCompletionData;
        }

        public static string ToCompletionString(this DirectiveCompletionData data)
        {
            // Example: Name HomeViewModel in namespace MyApp gives "HomeViewModel (in namespace
            // MyApp)". ToDescriptionString gives "MyApp.HomeViewModel, MyApp" when the assembly is
            // MyApp.
            return data.Name + " (in namespace " + data.Namespace + ")";
        }

        public static string ToDescriptionString(this DirectiveCompletionData data)
        {
            return data.Namespace + "." + data.Name + ", " + data.Assembly;
        }

        /// <summary>
        /// Splits an identifier into words at each lowercase-to-uppercase change and at each
        /// non-letter that follows a letter; that non-letter is dropped. Example:
        /// "MyApp.ViewModels.HomeViewModel" gives My, App, View, Models, Home, View, Model.
        /// Uppercase runs are not split, so "HTMLPage" stays one word, and a trailing digit after a
        /// letter, as in "Page2", is lost.
        /// </summary>
        public static List<string> SplitToWords(string source)
        {
            int lastMark = 0;
            List<string> words = new List<string>();
            for(int i=0; i<source.Length; i++) {
                if (i > 0 && !char.IsLetter(source[i]) && char.IsLetter(source[i-1])) {
                    if (lastMark < i)
                        words.Add(source.Substring(lastMark, i - lastMark));
                    lastMark = i + 1;
                }
                else if (i > 0 && char.IsLetter(source[i]) && char.IsLetter(source[i - 1]) && char.IsUpper(source[i]) && char.IsLower(source[i-1]))
                {
                    if (lastMark < i)
                        words.Add(source.Substring(lastMark, i - lastMark));
                    lastMark = i;
                }
            }
            if(lastMark < source.Length)
                words.Add(source.Substring(lastMark, source.Length - lastMark));
            return words;
        }

        /// <summary>
        /// The priority is the number of distinct words found in both lists, compared
        /// case-sensitively. Preferred keywords are added whole, not split. Example: type
        /// MyApp.ViewModels.HomeViewModel, view HomeView and keyword ViewModel share Home and View,
        /// which gives 2.
        /// </summary>
        public static int GetPriority(this DirectiveCompletionData directiveCompletion, string viewName, params string[] preferedKeywords)
        {
            List<string> typeNameParts = SplitToWords(directiveCompletion.Namespace + "." + directiveCompletion.Name);
            List<string> viewNameParts = SplitToWords(viewName);
            viewNameParts.AddRange(preferedKeywords);
            return typeNameParts.Intersect(viewNameParts).Count();
        }
    }
}
