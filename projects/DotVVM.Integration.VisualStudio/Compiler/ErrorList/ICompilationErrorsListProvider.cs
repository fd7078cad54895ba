/*
 * Declares one parameterless Initialize hook for a compilation error list provider.
 */
namespace DotVVM.Integration.VisualStudio.Compiler.ErrorList
{
    public interface ICompilationErrorsListProvider
    {
        void Initialize();
    }
}
