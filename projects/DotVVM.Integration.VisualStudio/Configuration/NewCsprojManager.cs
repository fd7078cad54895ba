/*
 * Edits a project file as XML. The constructor loads it into memory, AddDotNetCliToolReference
 * changes only that in-memory document, and nothing reaches disk until Save is called.
 */
using System.Linq;
using System.Xml.Linq;

namespace DotVVM.Integration.VisualStudio.Configuration
{
    /// <summary>
    /// Manages references in new csproj project format.
    /// </summary>
    public class NewCsprojManager
    {
        private readonly string fileName;

        private readonly XDocument document;

        public NewCsprojManager(string fileName)
        {
            this.fileName = fileName;
            document = XDocument.Load(fileName);
        }

        public void AddDotNetCliToolReference(string packageName, string version)
        {
            // Descendants searches every ItemGroup. Include values are compared ignoring case, so
            // "dotnet-Foo" matches an existing "dotnet-foo".
            var reference = document.Descendants("DotNetCliToolReference").FirstOrDefault(r =>
                string.Equals(r.Attribute("Include")?.Value, packageName,
                    System.StringComparison.CurrentCultureIgnoreCase));
            if (reference == null)
            {
                // add new reference
                reference = new XElement("DotNetCliToolReference", new XAttribute("Include", packageName));
                // A new reference always gets its own new ItemGroup appended at the end of the
                // root element.
                document.Root.Add(new XElement("ItemGroup", reference));
            }

            // Update version
            reference.SetAttributeValue("Version", version);
        }

        public void Save(string targetFileName = null)
        {
            // With no target given, the file is saved back to the path it was loaded from.
            document.Save(targetFileName ?? fileName);
        }
    }
}
