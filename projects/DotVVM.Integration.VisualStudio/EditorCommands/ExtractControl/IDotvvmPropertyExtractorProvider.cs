/*
 * Declares a factory that builds a DotvvmPropertyExtractor from a root design-time data context
 * stack and a compilation type finder.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;

namespace DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl
{
    public interface IDotvvmPropertyExtractorProvider
    {
        DotvvmPropertyExtractor GetExtractor(
                DesignTimeDataContextStack rootDataContextStack,
                CompilationTypeFinder compilationTypeFinder);
    }
}
