/*
 * Finds where a C# symbol is used inside the bindings of the solution's dothtml files. Find takes
 * the project whose assembly name matches the symbol's containing assembly and waits for its
 * compilation. It maps the symbol into that compilation and then runs ProcessFile over every
 * non-empty dothtml path from the project system. For each resolved identifier in each expression
 * host, ProcessFile maps the identifier's symbol into the same compilation. It records a location
 * when both sides are the very same symbol object.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.FindSymbols;
using System;
using System.Collections.Generic;
using System.Composition;
using System.Linq;

using IDothtmlExpressionHost = DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes.IDothtmlExpressionHost;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Framework.Compilation.Parser.Binding.Tokenizer;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.References
{
    [Export(typeof(IReferenceFinder))]
    public class DothtmlReferenceFinder : IReferenceFinder
    {
        private readonly IDothtmlFileContextProvider contextProvider;
        private readonly IProjectSystemService projectSystemService;

        [ImportingConstructor]
        public DothtmlReferenceFinder(
            IDothtmlFileContextProvider contextProvider,
            IProjectSystemService projectSystemService)
        {
            this.contextProvider = contextProvider;
            this.projectSystemService = projectSystemService;
        }

        public List<DothtmlReferenceLocation> ProcessFile(string fileName, ISymbol renamedSymbol, Compilation compilation)
        {
            List<IDothtmlExpressionHost> expressions = contextProvider.GetContextUncached(fileName).DesignTimeTree.ExpressionHosts;
            var locations = new List<DothtmlReferenceLocation>();

            foreach (var expHost in expressions)
            {
                foreach (var resolvedIdentifier in expHost.ResolvedIdentifiers)
                {
                    var symbol = EnsureFreshSymbol(resolvedIdentifier.Symbol, compilation);

                    // Reference equality works only because both symbols were mapped into the same
                    // compilation. A null target symbol yields no locations.
                    if (renamedSymbol != null && ReferenceEquals(renamedSymbol, symbol))
                        locations.Add(CreateLocation(fileName, resolvedIdentifier));
                }
            }

            return locations;
        }

        public DothtmlReferenceLocation[] Find(Solution solution, ISymbol referencedSymbol)
        {
            // SingleOrDefault throws if two projects share the assembly name. With no match, the
            // compilation is null, the target symbol becomes null, and no file produces locations.
            // Reading .Result blocks the calling thread until compilation finishes.
            var renamedSymbolProject = solution.Projects.SingleOrDefault(p => p.AssemblyName == referencedSymbol.ContainingAssembly.Name);
            var renamedSymbolCompilation = renamedSymbolProject?.GetCompilationAsync()?.Result;
            var ensuredRenamedSymbol = EnsureFreshSymbol(referencedSymbol, renamedSymbolCompilation);

            return projectSystemService
                .GetDotvvmFileFullPaths()
                .Where(fp => !string.IsNullOrEmpty(fp))
                .SelectMany(fileName => ProcessFile(fileName, ensuredRenamedSymbol, renamedSymbolCompilation))
                .ToArray();           
        }

        private static ISymbol EnsureFreshSymbol(ISymbol referencedSymbol, Compilation targetCompilation)
        {
            if (referencedSymbol == null || targetCompilation == null)
                return null;

            // Zero or several similar symbols give null, so an ambiguous mapping never matches
            // anything.
            var similarSymbols = SymbolFinder.FindSimilarSymbols(referencedSymbol, targetCompilation).ToList();
            if (similarSymbols.Count != 1)
                return null;

            return similarSymbols.Single();
        }

        private DothtmlReferenceLocation CreateLocation(string fileName, ResolvedExpressionNode resolvedNodeInfo)
        {
            // Takes the first identifier token whose text equals the symbol name, and throws if
            // there is none. The file offset is the binding value's start plus the token's offset,
            // so 120 + 5 gives 125.
            var identifierToken = resolvedNodeInfo.BindingParserNode.Tokens.First(t => t.Type == BindingTokenType.Identifier && resolvedNodeInfo.Symbol.Name == t.Text);

            return new DothtmlReferenceLocation(resolvedNodeInfo.ValueRange.StartPosition + identifierToken.StartPosition,
                identifierToken.Length, resolvedNodeInfo.Symbol.Name, fileName);
        }
    }
}
