/*
 * Finds dothtml locations that refer to a Roslyn symbol, either across a whole Solution or within
 * one file checked against a given Compilation.
 */
using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.References
{
    public interface IReferenceFinder
    {
        Task<IList<DothtmlReferenceLocation>> FindAsync(Solution solution, ISymbol referencedSymbol);
        Task<IList<DothtmlReferenceLocation>> ProcessFileAsync(string fileName, ISymbol renamedSymbol, Compilation compilation);
    }
}
