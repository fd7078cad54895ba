/*
 * State shared by all executor steps. Path properties are filled in as steps run. Registry
 * locations and extension identifiers are fixed, and a progress callback is excluded from JSON
 * serialization.
 */
using System;
using Newtonsoft.Json;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.Common
{
    public class CommonState
    {
        public string InstallerDirectory { get; set; }

        public string VisualStudioInstallPath { get; set; }

        public string[] VisualStudioProfileExtensionsFolders { get; set; }

        public string VisualStudioVersion { get; set; }

        public string SkuName { get; set; }

        public string SkuVersion { get; set; }

        public string InstanceId { get; set; }

        /// <summary>
        /// Expression-bodied, so each read builds a new Guid with the same fixed value. It names
        /// the per-user uninstall subkey.
        /// </summary>
        public Guid UninstallGuid => new Guid("4753C26E-6950-4C06-BF4D-C4A52740D924");

        /// <summary>
        /// The standard Windows location where programs register to appear in the
        /// installed-programs list.
        /// </summary>
        public string UninstallRegKeyPath => @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        public string FreeExtensionId => "DotVVM.VS2015Extension.Free..ff9401c7-99da-4a9c-9800-1ffdcd4f13b3";

        public string ProExtensionId { get; set; }

        public string PrironiaSubkeyName => "{4CBF072E-5204-40A3-A265-DBB5121E0BF5}";

        /// <summary>
        /// A delegate cannot be serialized meaningfully, so JsonIgnore keeps it out of the JSON.
        /// </summary>
        [JsonIgnore]
        public Action<double, InstallationProgress> SetProgress { get; set; }
    }
}
