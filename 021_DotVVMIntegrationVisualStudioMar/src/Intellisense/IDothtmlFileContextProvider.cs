/*
 * Returns a DothtmlFileContext for the given file name.
 */
using DotVVM.Framework.Compilation;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense
{
    public interface IDothtmlFileContextProvider
	{
		DothtmlFileContext GetContextUncached(string fileName);
	}
}
