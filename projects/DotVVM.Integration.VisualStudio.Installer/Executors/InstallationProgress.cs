using System.ComponentModel;

namespace DotVVM.Integration.VisualStudio.Installer.Executors
{
    /// <summary>
    /// Represents the current installation task.
    /// </summary>
    public enum InstallationProgress
    {
        /// <summary>
        /// Downloading the extension archive.
        /// </summary>
        [Description("Downloading...")]
        Downloading,

        /// <summary>
        /// Downloaded the extension archive and extracting it.
        /// </summary>
        [Description("Extracting...")]
        Downloaded,

        /// <summary>
        /// Removing old (free) extension.
        /// </summary>
        [Description("Removing older versions...")]
        RemovingFreeVs,

        /// <summary>
        /// Free extension removed.
        /// </summary>
        [Description("Preparing to install...")]
        FreeVsRemoved,

        /// <summary>
        /// Installing ASP.NET extension.
        /// </summary>
        [Description("Installing\r\nThis operation can take some time.")]
        Installing,

        /// <summary>
        /// Installation done, finishing.
        /// </summary>
        [Description("Cleaning installation files...")]
        Finishing,

        /// <summary>
        /// Done.
        /// </summary>
        [Description("Finished")]
        Done
    }

    /// <summary>
    /// These texts mirror the Description attributes and must be kept in sync when a member is
    /// added. Installing uses "\n" here where the attribute uses "\r\n".
    /// </summary>
    public static class InstallationProgressExtensions
    {
        public static string GetText(this InstallationProgress progres)
        {
            switch (progres)
            {
                case InstallationProgress.Downloading:
                    return "Downloading...";
                case InstallationProgress.Downloaded:
                    return "Extracting...";
                case InstallationProgress.RemovingFreeVs:
                    return "Removing older versions...";
                case InstallationProgress.FreeVsRemoved:
                    return "Preparing to install...";
                case InstallationProgress.Installing:
                    return "Installing\nThis operation can take some time.";
                case InstallationProgress.Finishing:
                    return "Cleaning installation files...";
                case InstallationProgress.Done:
                    return "Finished";
                default:
                    // Values outside the declared members, such as cast integers, produce an empty
                    // string.
                    return "";
            }
        }
    }
}
