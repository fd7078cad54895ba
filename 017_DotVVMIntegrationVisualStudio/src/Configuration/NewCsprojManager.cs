/*
 * Loads a project file as XML when constructed, adds or updates a DotNetCliToolReference in
 * memory, and writes changes to disk only when Save is called.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace DotVVM.Integration.VisualStudio.Configuration
{
    public class NewCsprojManager 
    {
        private readonly string fileName;
        private readonly XDocument document;

        public NewCsprojManager(string fileName)
        {
            this.fileName = fileName;
            this.document = XDocument.Load(fileName);
        }
        public void AddDotNetCliToolReference(string packageName, string version)
        {
            // The match on Include is case-insensitive and searches the whole document. An
            // existing reference stays where it is, and only its Version changes.
            var dotnet = document.Descendants("DotNetCliToolReference")
                .FirstOrDefault(r => String.Equals(r.Attribute("Include")?.Value, packageName, StringComparison.CurrentCultureIgnoreCase));
            if (dotnet == null)
            {
                dotnet = new XElement("DotNetCliToolReference", new XAttribute("Include", packageName));
                // A new reference gets its own ItemGroup appended to the root.
                this.document.Root.Add(new XElement("ItemGroup", dotnet));
            }
            dotnet.SetAttributeValue("Version", version);
        }

        public void Save(string targetFileName = null)
        {
            // With no target, the loaded file is overwritten.
            this.document.Save(targetFileName ?? this.fileName);
        }
    }
   
}
