/*
 * Two command kinds, named for void and Task return shapes.
 */
namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.GenerateCommnad
{
    public enum CommandType
    {
        VoidCommand,
        TaskCommand,
    }
}
