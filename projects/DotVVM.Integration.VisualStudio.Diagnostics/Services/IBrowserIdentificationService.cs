/*
 * Maps a user-agent string to a browser name.
 */
namespace DotVVM.Integration.VisualStudio.Diagnostics.Services
{
    public interface IBrowserIdentificationService
    {
        string GetBrowserName(string userAgent);
    }
}
