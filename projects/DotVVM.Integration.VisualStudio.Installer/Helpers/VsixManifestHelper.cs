/*
 * Reads an extension's version from extension.vsixmanifest in a folder, taken from the Version
 * attribute of Metadata/Identity in the 2011 VSIX schema namespace. It returns null when the file
 * is missing or when loading or validation fails, and reports those failures to
 * Diagnostics.TrackException.
 */
using System;
using System.IO;
using System.Xml.Linq;
using DotVVM.Integration.VisualStudio.Installer.Logging;

namespace DotVVM.Integration.VisualStudio.Installer.Helpers
{
    public class VsixManifestHelper
    {
        /// <summary>
        /// Loads the extension.vxismanifest XML file from the specified folder and attempts to read the extension version.
        /// If the extension could not be found, returns null.
        /// </summary>
        public static string GetExtensionVersionFromManifest(string directory)
        {
            string manifestFile = Path.Combine(directory, "extension.vsixmanifest");

            if (!File.Exists(manifestFile))
            {
                return null;
            }

            try
            {
                var xNamespace = XNamespace.Get("http://schemas.microsoft.com/developer/vsx-schema/2011");
                // Each ?. step yields null if an element or the attribute is missing, and that
                // null then fails the check below.
                var extensionVersion = XDocument.Load(manifestFile)
                    .Root?.Element(xNamespace + "Metadata")
                    ?.Element(xNamespace + "Identity")
                    ?.Attribute("Version")
                    ?.Value;

                // Needs two to four numeric parts. 1.2.3 passes, while 5 or 1.2-beta fail and lead
                // to null.
                if (!Version.TryParse(extensionVersion, out var _))
                {
                    throw new Exception("The Version element is not valid!");
                }

                return extensionVersion;
            }
            catch (Exception ex)
            {
                Diagnostics.TrackException(exception: ex, errorCode: ex.HResult, message: ex.Message);
                return null;
            }
        }
    }
}
