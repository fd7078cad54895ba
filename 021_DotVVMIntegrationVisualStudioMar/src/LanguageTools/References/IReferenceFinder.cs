/*
 * Finds dothtml references to a Roslyn symbol, either across a whole solution, returned as an
 * array, or in one file against a given compilation, returned as a list.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using Microsoft.CodeAnalysis;
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.References
{
	public interface IReferenceFinder
	{
		DothtmlReferenceLocation[] Find(Solution solution, ISymbol referencedSymbol);
		List<DothtmlReferenceLocation> ProcessFile(string fileName, ISymbol renamedSymbol, Compilation compilation);
	}
}
