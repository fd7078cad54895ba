/*
 * Identifies which of a dialog's two buttons, left or right, is meant.
 */
namespace DotVVM.Integration.VisualStudio.Installer.ViewModels
{
    public enum DialogButton
    {
        Left,
        Right
    }
}
