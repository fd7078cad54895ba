/*
 * Holds the outcome of one VSIXInstaller.exe run, filled from its exit code.
 */
namespace DotVVM.Integration.VisualStudio.Installer.Helpers
{
    public class VsixResult
    {
        public int ExitCode { get; set; }
        public bool Success { get; set; }
        public bool IsFilesOrProcessesPending { get; set; }
    }
}
