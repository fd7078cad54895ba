/*
 * Defines the theme values and an interface that reports which one is current.
 */
namespace DotVVM.Integration.VisualStudio.Classification
{
    public enum VisualStudioTheme
    {
        Unknown,
        Light,
        Dark,
        Blue
    }
    public interface IVisualStudioThemeInfoProvider
    {
        VisualStudioTheme GetCurrentTheme();
    }
}
