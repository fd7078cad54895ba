/*
 * Finds the places in dothtml files where binding expressions resolve to a given Roslyn symbol.
 * FindAsync picks the project whose assembly declares the symbol and takes that project's
 * compilation. It then remaps the symbol into that compilation and runs ProcessFileAsync over
 * every DotVVM file path. For each file, every identifier resolved in the file's binding
 * expressions is remapped into the same compilation and compared by reference with the target.
 * Each match becomes a location whose start is the binding value's start plus the token's offset.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Tokenizer;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.FindSymbols;
using Microsoft.CodeAnalysis.Text;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.References
{
    /// <summary>
    /// Exported through MEF; the two services come from the importing constructor.
    /// </summary>
    [Export(typeof(IReferenceFinder))]
    public class DothtmlReferenceFinder : IReferenceFinder
    {
        private readonly IDothtmlFileContextProvider contextProvider;
        private readonly IProjectSystemService projectSystemService;

        [ImportingConstructor]
        public DothtmlReferenceFinder(IDothtmlFileContextProvider contextProvider, IProjectSystemService projectSystemService)
        {
            this.contextProvider = contextProvider;
            this.projectSystemService = projectSystemService;
        }


        /// <summary>
        /// Matching uses ReferenceEquals, so it depends on renamedSymbol and each remapped symbol
        /// both coming from the same compilation object. Identifiers that cannot be remapped to
        /// exactly one symbol are skipped.
        /// </summary>
        public async Task<IList<DothtmlReferenceLocation>> ProcessFileAsync(string fileName, ISymbol renamedSymbol, Compilation compilation)
        {
            var fileContext = await contextProvider.GetContextUncachedAsync(fileName);
            var bindingNodes = await fileContext.DesignTimeTree.GetExpressionsHostsAsync();
            var result = new List<DothtmlReferenceLocation>();

            foreach (var exprNode in bindingNodes)
            {
                foreach (var resolvedExpressionNode in exprNode.ResolvedIdentifiers)
                {
                    var freshSymbol = EnsureFreshSymbol(resolvedExpressionNode.Symbol, compilation);
                    if (freshSymbol != null && ReferenceEquals(renamedSymbol, freshSymbol))
                    {
                        result.Add(CreateLocation(fileName, resolvedExpressionNode));
                    }
                }
            }
            return result;
        }

        public async Task<IList<DothtmlReferenceLocation>> FindAsync(Solution solution, ISymbol referencedSymbol)
        {
            // Projects are matched on assembly name. SingleOrDefault throws if two projects share
            // that name. When no project matches, the result is an empty list.
            var referencedSymbolProject = solution.Projects.SingleOrDefault(p => p.AssemblyName == referencedSymbol.ContainingAssembly.Name);
            if (referencedSymbolProject == null)
            {
                return new List<DothtmlReferenceLocation>();
            }

            var renamedSymbolCompilation = await referencedSymbolProject.GetCompilationAsync();
            // This can be null when no single counterpart exists. In that case ReferenceEquals
            // never succeeds for non-null symbols, so every file yields nothing.
            var ensuredRenamedSymbol = EnsureFreshSymbol(referencedSymbol, renamedSymbolCompilation);

            var dotvvmFiles = projectSystemService.GetDotvvmFileFullPaths();
            
            var locationList = new List<DothtmlReferenceLocation>();
            // Files are processed one after another, and empty paths are skipped.
            foreach(var fileName in dotvvmFiles.Where(fp => !string.IsNullOrEmpty(fp)))
            { 
                locationList.AddRange(await ProcessFileAsync(fileName, ensuredRenamedSymbol, renamedSymbolCompilation));
            }

            return locationList;
        }

        /// <summary>
        /// Returns the counterpart of a symbol in the target compilation. It returns null for a
        /// null symbol, a null compilation, or when zero or several similar symbols are found.
        /// </summary>
        private static ISymbol EnsureFreshSymbol(ISymbol referencedSymbol, Compilation targetCompilation)
        {
            if(referencedSymbol == null)
            {
                return null;
            }
            if(targetCompilation == null)
            {
                return null;
            }

            var freshSymbols = SymbolFinder.FindSimilarSymbols(referencedSymbol, targetCompilation).ToList();
            if(freshSymbols.Count != 1)
            {
                return null;
            }
            return freshSymbols.Single();
        }
        /// <summary>
        /// Token positions are relative to the binding value. For example, a value starting at 200
        /// and an identifier token at 5 with length 4 give a location at 205 with length 4. First
        /// throws if no identifier token carries the symbol's name.
        /// </summary>
        private DothtmlReferenceLocation CreateLocation(string fileName, ResolvedExpressionNode resolvedNodeInfo)
        {
            var identifierToken = resolvedNodeInfo.BindingParserNode.Tokens.First(t => t.Type == BindingTokenType.Identifier
                    && resolvedNodeInfo.Symbol.Name == t.Text);
            return new DothtmlReferenceLocation(resolvedNodeInfo.ValueRange.StartPosition + identifierToken.StartPosition, identifierToken.Length, 
                resolvedNodeInfo.Symbol.Name, fileName);
        }
    }
    /// <summary>
    /// Every member except OriginalText is fixed at construction.
    /// </summary>
    public struct DothtmlReferenceLocation : ITextRange
    {
        public int StartPosition { get; }

        public int EndPosition { get; }

        public int Length { get; }
        public string FilePath { get; }

        /// <summary>
        /// Set to the symbol's name when created by the finder.
        /// </summary>
        public string? OriginalText { get; set; }

        public DothtmlReferenceLocation(int start, int lenght, string text, string fileName)
        {
            StartPosition = start;
            Length = lenght;
            // The end is exclusive and computed once, as start plus length.
            EndPosition = StartPosition + Length;
            FilePath = fileName;
            OriginalText = text;
        }
    }

}
