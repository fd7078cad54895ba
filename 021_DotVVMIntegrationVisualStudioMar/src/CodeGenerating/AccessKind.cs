/*
 * Access levels that can be requested for a generated member.
 */
namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating
{
    public enum AccessKind
    {
        Public, Internal, Protected, Private
    }
}
