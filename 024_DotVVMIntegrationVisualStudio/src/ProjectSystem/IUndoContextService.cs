/*
 * Opens an undo context under the given name.
 */
namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    public interface IUndoContextService
    {
        IUndoContext Create(string name);
    }
}
