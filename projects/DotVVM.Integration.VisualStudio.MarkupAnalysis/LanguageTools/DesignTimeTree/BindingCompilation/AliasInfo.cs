/*
 * Record pairing an alias name with a flag marking whether it is an import.
 */
namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation
{
    public record AliasInfo(string Name, bool IsImport);
}
