/*
 * Declares one operation that reports the current Visual Studio theme.
 */
namespace DotVVM.Integration.VisualStudio.Classification
{
    public interface IVisualStudioThemeInfoProvider
    {
        VisualStudioTheme GetCurrentTheme();
    }
}
