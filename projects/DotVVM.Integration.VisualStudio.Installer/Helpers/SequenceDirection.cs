/*
 * Why a sequence view changes: forward, back, or a special view showing or closing.
 */
namespace DotVVM.Integration.VisualStudio.Installer.Helpers
{
    public enum SequenceDirection
    {
        Forward,
        Back,
        SpecialShowing,
        SpecialClosing
    }
}
