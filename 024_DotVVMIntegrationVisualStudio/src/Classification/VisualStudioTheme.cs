/*
 * Theme values, with Unknown as the zero default of the enum.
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
}
