/*
 * Stages of an installation run, declared in order from Downloading to Done.
 */
namespace DotVVM.Integration.VisualStudio.Installer.Executors
{
    public enum InstallationProgress
    {
        Downloading,
        Downloaded,
        RemovingFreeVs,
        FreeVsRemoved,
        Installing,
        Finishing,
        Done
    }
}
