/*
 * Builds completion candidates for dothtml directive values. Import values are resolved against
 * the Roslyn compilation at the cursor and handed to BindingCompletionLogic. Type-name values come
 * from scanning type declarations in the workspace syntax trees into DirectiveCompletionData.
 * Callers can narrow that data with FilterByTypedText and SelectMarkupControls, format it with
 * ToCompletionString and ToDescriptionString, and rank it with GetPriority, which counts words
 * shared with the view name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Compilation.Parser.Binding.Directives;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion
{
    /// <summary>
    /// One candidate type for a directive value, as built by GetTypeNameAssemblySuggestions.
    /// </summary>
    public class DirectiveCompletionData
    {
        public string Name { get; set; }

        public string Assembly { get; set; }
        public string Namespace { get; set; }

        public bool IsMarkupControl { get; set; }

        public bool IsResourceClass { get; set; }

        public bool IsInterface { get; set; }

        public bool IsStruct { get; set; }
    }
    public static class DirectiveCompletionLogic
    {
        /// <summary>
        /// Gets the import directive value suggestions.
        /// </summary>
        public static IEnumerable<SuggestedSymbolInfo> GetImportDirectiveValueSuggestions(DothtmlEditorContext context)
        {
            var importDirective = context.GetCurrentDesignTimeImportDirective();
            var compilation = context?.DesignTimeTree.TreeResolver.BindingRegistry.BindingTypeResolver.Compilation;

            if (importDirective == null || compilation == null)
            {
                return Enumerable.Empty<SuggestedSymbolInfo>();
            }
            // Resolves the import text up to the cursor into the namespace or type being
            // completed.
            var target = importDirective.GetCompletionTarget(compilation, context.CursorPosition);

            var namespaceSymbol = target.Symbol as INamespaceOrTypeSymbol;
            // An unresolved name after a dot has no container to list, so nothing is offered. An
            // unresolved name without a dot falls back to the global namespaces. Otherwise the
            // members of the resolved namespace or type are listed.
            if (target.IsErrorSymbol && target.IsMemberAccess)
            {
                return Enumerable.Empty<SuggestedSymbolInfo>();
            }
            else if (target.IsErrorSymbol && !target.IsMemberAccess)
            {
                return BindingCompletionLogic.GetGlobalNamespaceSuggestions(context);
            }
            else
            {
                return BindingCompletionLogic.GetNamespaceOrTypeSuggestions(true, namespaceSymbol);
            }
        }

        /// <summary>
        /// Gets the type name assembly suggestions.
        /// </summary>
        public static IEnumerable<DirectiveCompletionData> GetTypeNameAssemblySuggestions(DothtmlEditorContext context)
        {
            var syntaxTreeInfo = context.RoslynWorkspace.GetSyntaxTrees();
            // Takes every type declaration node in every tree, so a partial type declared in two
            // places yields two entries; declarations with no resolvable symbol are dropped.
            var typeInfos = syntaxTreeInfo
               .SelectMany(i => i.Tree.GetRoot().DescendantNodes().OfType<TypeDeclarationSyntax>()
               .Select(n => new { Symbol = i.SemanticModel.GetDeclaredSymbol(n), Compilation = i.Compilation, Node = n })
               .Where(n => n.Symbol != null));
            return typeInfos.Select(t => new DirectiveCompletionData
            {
                Name = t.Symbol.Name,
                Namespace = t.Symbol.ContainingNamespace.ToString(),
                Assembly = t.Compilation.AssemblyName,
                IsMarkupControl = (t.Symbol as ITypeSymbol).BaseTypesAndSelf().Any(s => s.EqualTo(typeof(DotvvmMarkupControl))),
                IsInterface = t.Node is InterfaceDeclarationSyntax,
                IsStruct = t.Node is StructDeclarationSyntax,
            });
        }

        public static IEnumerable<DirectiveCompletionData> FilterByTypedText(DothtmlEditorContext context, IEnumerable<DirectiveCompletionData> directiveCompletionData)
        {
            // Outside a directive token, or with the cursor at its very start, there is no typed
            // prefix and the data is returned unfiltered.
            if (context.CurrentToken?.Type != DothtmlTokenType.Directive ||
                context.CursorPosition == context.CurrentToken.StartPosition) return directiveCompletionData;
            // The prefix is the token text before the cursor. Typing "Con" matches a type named
            // ContactView by its name, and "MyApp.C" matches it by its full name in namespace
            // MyApp.
            var path = string.Concat(context.CurrentToken.Text.Take(context.CursorPosition - context.CurrentToken.StartPosition));
            return string.IsNullOrWhiteSpace(path) ? directiveCompletionData :
                directiveCompletionData.Where(w => w.Name.StartsWith(path, StringComparison.OrdinalIgnoreCase) ||
                string.Format("{0}.{1}", w.Namespace, w.Name).StartsWith(path, StringComparison.OrdinalIgnoreCase));
        }

        public static IEnumerable<DirectiveCompletionData> SelectMarkupControls(DothtmlEditorContext context, IEnumerable<DirectiveCompletionData> directiveCompletionData)
        {
            // Only baseType narrows the list to markup-control types; ToList evaluates the filter
            // once.
            if (context.GetCurrentDirective()?.Name == "baseType")
            {
                directiveCompletionData = directiveCompletionData.Where(t => t.IsMarkupControl).ToList();
            }
            return directiveCompletionData;
        }

        public static string ToCompletionString(this DirectiveCompletionData data)
        {
            return $"{data.Name} (in namespace {data.Namespace})";
        }
        public static string ToDescriptionString(this DirectiveCompletionData data)
        {
            return $"{data.Namespace}.{data.Name}, {data.Assembly}";
        }


        /// <summary>
        /// Splits at each letter followed by a non-letter, dropping that character, and at each
        /// lowercase letter followed by an uppercase one. Example: "MyApp.Views.HomeView" gives My,
        /// App, Views, Home, View. A run of non-letters keeps all but its first character, so
        /// "a..b" gives "a" and ".b".
        /// </summary>
        public static List<string> SplitToWords(string source)
        {
            int word = 0;
            var result = new List<string>();
            for (int i = 0; i < source.Length; i++)
            {
                if (i > 0 && !char.IsLetter(source[i]) && char.IsLetter(source[i - 1]))
                {
                    if (word < i) result.Add(source.Substring(word, i - word));
                    word = i + 1;
                }
                else if (i > 0 && char.IsLetter(source[i]) && char.IsLetter(source[i - 1]) && char.IsUpper(source[i]) && char.IsLower(source[i - 1]))
                {
                    if (word < i) result.Add(source.Substring(word, i - word));
                    word = i;
                }
            }
            if (word < source.Length) result.Add(source.Substring(word, source.Length - word));
            return result;
        }
        /// <summary>
        /// Counts distinct words of the full type name that also occur among the view name's words
        /// or the keywords, compared case-sensitively; keywords are used whole, not split. Example:
        /// type MyApp.ViewModels.HomeViewModel with viewName "Home.dothtml" and keyword "Model"
        /// shares Home and Model, giving 2.
        /// </summary>
        public static int GetPriority(this DirectiveCompletionData directiveCompletion, string viewName, params string[] preferedKeywords)
        {
            var assemblyWords = SplitToWords(directiveCompletion.Namespace + "." + directiveCompletion.Name);
            var nameWords = SplitToWords(viewName);
            nameWords.AddRange(preferedKeywords);
            return assemblyWords.Intersect(nameWords).Count();
        }
    }
}
