/*
 * Empty interface; it declares no members for implementers.
 */
namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors
{
    public interface IDothtmlExpressionHost
    {

    }
}
