/*
 * Declares an empty class that has no members or behavior.
 */
namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment
{
    public class FrameworkNameInfo
    {
    }
}
