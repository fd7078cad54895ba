/*
 * Reads the Web Tools version from the file version of the HTML editor DLL under a Visual Studio
 * install, and compares it with a minimum version string.
 */
using System;
using System.Diagnostics;
using System.IO;
using DotVVM.Integration.VisualStudio.Common.Data;

namespace DotVVM.Integration.VisualStudio.Installer.Helpers
{
    public class WebToolsVersionHelper
    {
        public static Version GetInstalledVersion(string vsInstallPath)
        {
            var ideFile = new FileInfo(Path.Combine(vsInstallPath, @"Extensions\Microsoft\Web Tools\Editors\Microsoft.Html.Editor.dll"));
            if (!ideFile.Exists)
            {
                return null;
            }

            var versionInfo = FileVersionInfo.GetVersionInfo(ideFile.FullName);
            // The Version constructor throws if the file has no version or one it can't parse.
            return new Version(versionInfo.FileVersion);
        }

        public static bool AreWebToolsInstalled(VisualStudioVersionInfo version, string minVersion)
        {
            var installedVersion = GetInstalledVersion(version.InstallPath);
            return installedVersion != null && installedVersion >= Version.Parse(minVersion);
        }
    }
}
