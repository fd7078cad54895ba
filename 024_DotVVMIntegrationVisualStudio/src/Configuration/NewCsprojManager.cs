using System.Linq;
using System.Xml.Linq;

namespace DotVVM.Integration.VisualStudio.Configuration
{
    /// <summary>
    /// Edits the project file as raw XML. Nothing is written to disk until Save.
    /// </summary>
    public class NewCsprojManager
    {
        private readonly string fileName;
        private readonly XDocument document;

        public NewCsprojManager(string fileName)
        {
            this.fileName = fileName;
            this.document = XDocument.Load(fileName);
        }

        /// <summary>
        /// Adds reference to .NET tool. For the Microsoft.VisualStudio.Web.Browser tool to work in ASP.NET Core 2.0 in Visual Studio 2015, a tool reference to Microsoft.VisualStudio.Web.BrowserLink.Loader tool must be added manually.
        /// </summary>
        public void AddDotNetCliToolReference(string packageName, string version)
        {
            // The element name has no XML namespace, so only project files without one match. The
            // package name is compared case-insensitively.
            var existingItem = document.Descendants("DotNetCliToolReference")
                .FirstOrDefault(r => string.Equals(r.Attribute("Include")?.Value, packageName, System.StringComparison.CurrentCultureIgnoreCase));
            if (existingItem == null)
            {
                existingItem = new XElement("DotNetCliToolReference",
                    new XAttribute("Include", packageName));
                // Each new reference gets its own ItemGroup, appended at the end of the root.
                document.Root.Add(
                    new XElement("ItemGroup",
                        existingItem)
                );
            }

            // An existing reference also has its version overwritten.
            existingItem.SetAttributeValue("Version", version);
        }

        public void Save(string targetFileName = null)
        {
            // With no target, the loaded file is overwritten.
            this.document.Save(targetFileName ?? this.fileName);
        }
    }

}
