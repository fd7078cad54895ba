/*
 * Gives completion code its own context type: the constructor hands every argument unchanged to
 * DothtmlEditorContext and the class adds no members, so it behaves exactly as the base class.
 */
using DotVVM.Framework.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense
{
	public class DothtmlCompletionContext: DothtmlEditorContext
	{
		public DothtmlCompletionContext(string markupFileName, string projectFileName, int position, Project project, DotvvmConfiguration configuration, DesignTimeControlResolver controlResolver,
			CompilationTypeFinder compilationTypeFinder, DesignTimeTree controlTree, IProcessedFilesCache processedFilesCache)
			: base(markupFileName, projectFileName, position, project, configuration, controlResolver, compilationTypeFinder, controlTree, processedFilesCache) { }
	}
}
