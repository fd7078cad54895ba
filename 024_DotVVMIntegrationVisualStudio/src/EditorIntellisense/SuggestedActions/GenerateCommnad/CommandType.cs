/*
 * Distinguishes a void command from a Task-returning command.
 */
namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.GenerateCommnad
{
    public enum CommandType
    {
        VoidCommand,
        TaskCommand
    }
}
