/*
 * Creates an undo context labelled with the given name.
 */
namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    public interface IUndoContextService
    {
        IUndoContext Create(string name);
    }
}
