/*
 * Extends the common version entry with VS2017 setup data and tells whether a named package is
 * installed at or above a minimum version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Integration.VisualStudio.Common.Data;

namespace DotVVM.Integration.VisualStudio.Installer.Providers
{
    public class VisualStudio2017VersionInfo : VisualStudioVersionInfo
    {
        public string InstanceId { get; set; }

        public List<KeyValuePair<string, string>> PackageVersions { get; set; }

        public string SkuName { get; set; }

        public string VisualStudioSetupPath { get; set; }

        public string UserProfileVersion { get; set; }

        public bool IsProductInstalled(string name, Version minVersion)
        {
            var item = PackageVersions.FirstOrDefault(p => p.Key == name);
            // An absent package yields a default pair whose Value is null, so it counts as not
            // installed.
            return item.Value != null
                && new Version(item.Value) >= minVersion;
        }
    }
}
