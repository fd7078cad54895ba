/*
 * Adds compilation settings to the web.config file beside the current project file, and is
 * exported through MEF for import. AddCompilationSectionToWebConfig loads the file, lets the
 * nested ConfigBuilder edit the XML in place, and saves it back; a missing file is left untouched.
 * ConfigBuilder creates whichever part of the system.web, compilation and assemblies chain is
 * absent and sets debug to true. It adds a netstandard reference and, for older .NET Framework
 * targets, a System.Runtime reference.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Runtime.Versioning;
using System.Xml;

namespace DotVVM.Integration.VisualStudio.Services
{
  [Export]
  public class WebConfigService
  {
    private readonly ProjectService projectService;

    [ImportingConstructor]
    public WebConfigService(ProjectService projectService)
    {
      this.projectService = projectService;
    }

    public void AddCompilationSectionToWebConfig(FrameworkName targetFramework)
    {
      // The file name is fixed as web.config in the project file's directory; files with other
      // names are not looked for.
      var WebConfigPath = Path.GetDirectoryName(this.projectService.GetProjectInfo().FileName) + @"\web.config";

      if (File.Exists(WebConfigPath))
      {
        var xmlDoc = new XmlDocument();
        xmlDoc.Load(WebConfigPath);
        new ConfigBuilder(xmlDoc, targetFramework).UpdateDocument();
        xmlDoc.Save(WebConfigPath);
      }
    }


    /// <summary>
    /// Holds the loaded document and the target framework, and builds every new node from that
    /// document so the nodes can be inserted into it.
    /// </summary>
    private class ConfigBuilder
    {
      private readonly XmlDocument document;
      private readonly FrameworkName targetFramework;

      public ConfigBuilder(XmlDocument document, FrameworkName targetFramework)
      {
        this.document = document;
        this.targetFramework = targetFramework;
      }

      /// <summary>
      /// Only the first missing level is created, along with everything below it. Each branch
      /// returns after a single change.
      /// </summary>
      internal void UpdateDocument()
      {
        // The XPath matches the first system.web element anywhere in the file, not only one
        // directly under the root.
        var mainSystemWeb = document.SelectSingleNode("//system.web");
        if (mainSystemWeb != null)
        {
          var systemWebCompilation = document.SelectSingleNode("//system.web/compilation");
          if (systemWebCompilation != null)
          {
            // XmlAttributeCollection.Append replaces an existing debug attribute rather than
            // adding a second one.
            systemWebCompilation.Attributes.Append(CreateDebugAttribute());

            var systemWebAssemblies = document.SelectSingleNode("//system.web/compilation/assemblies");
            if (systemWebAssemblies != null)
            {              
              // Entries that are already present are skipped, so running this twice on the same
              // file adds no duplicate add elements.
              AddAssemblies(systemWebAssemblies);
              return;
            }
            else
            {         
              systemWebCompilation.AppendChild(CreateAssembliesNode());
              return;
            }
          }
          else
          {
            XmlNode compilationNode = CreateCompilationNode();
            mainSystemWeb.AppendChild(compilationNode);
            return;
          }
        }
        else
        {
          // With no system.web at all, a complete system.web, compilation and assemblies tree is
          // appended under the root element.
          document.DocumentElement.AppendChild(PrepareSystemWebNode());
          return;
        }
      }

      private XmlNode CreateAddNetstandardNode() 
      {
        var attribute = document.CreateAttribute("assembly");
        attribute.Value = "netstandard, Version=2.0.0.0, Culture=neutral, PublicKeyToken=cc7b13ffcd2ddd51";

        var addNode = document.CreateNode(XmlNodeType.Element, "add", null);
        addNode.Attributes.Append(attribute);
        return addNode;
      }

      private XmlNode CreateAddSystemRuntimeNode()
      {
        var attribute = document.CreateAttribute("assembly");
        attribute.Value = "System.Runtime, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";

        var addNode = document.CreateNode(XmlNodeType.Element, "add", null);
        addNode.Attributes.Append(attribute);
        return addNode;
      }

      private void AddAssemblies(XmlNode assemblies)
      {
        bool isFullFramework = string.Equals(this.targetFramework.Identifier, ".NETFramework", StringComparison.OrdinalIgnoreCase)
          && this.targetFramework.Version < new Version(4, 6, 0, 1);

        var netstandardNode = this.CreateAddNetstandardNode();
        if (!HasAddNode(assemblies, netstandardNode))
        {
          assemblies.AppendChild(netstandardNode);
        }
        if (isFullFramework)
        {
          var systemRuntimeNode = this.CreateAddSystemRuntimeNode();
          if (!HasAddNode(assemblies, systemRuntimeNode))
          {
            assemblies.AppendChild(systemRuntimeNode);
          }
        }
      }

      /// <summary>
      /// Matches an existing add element by its assembly attribute, ignoring case, so a differently
      /// cased entry still counts as present.
      /// </summary>
      private static bool HasAddNode(XmlNode assemblies, XmlNode addNode)
      {
        var assembly = addNode.Attributes["assembly"].Value;
        foreach (XmlNode child in assemblies.ChildNodes)
        {
          // Text and comment children have no attribute collection, so they are skipped instead of
          // causing a null dereference.
          var existing = child.Attributes == null ? null : child.Attributes["assembly"];
          if (child.Name == "add" && existing != null && string.Equals(existing.Value, assembly, StringComparison.OrdinalIgnoreCase))
          {
            return true;
          }
        }
        return false;
      }

      private XmlNode CreateAssembliesNode()
      {
        var assemblies = document.CreateNode(XmlNodeType.Element, "assemblies", null);
        AddAssemblies(assemblies);
        return assemblies;
      }

      private XmlNode CreateCompilationNode()
      {
        var compilationNode = document.CreateNode(XmlNodeType.Element, "compilation", null);

        var targetFrameworkAttribute = document.CreateAttribute("targetFramework");
        // Version.ToString writes only the parts the FrameworkName holds, for example "4.7.2".
        targetFrameworkAttribute.Value = this.targetFramework.Version.ToString();

        compilationNode.Attributes.Append(CreateDebugAttribute());
        compilationNode.Attributes.Append(targetFrameworkAttribute);
        compilationNode.AppendChild(CreateAssembliesNode());

        return compilationNode;
      }

      private XmlAttribute CreateDebugAttribute()
      {
        var attribute = document.CreateAttribute("debug");
        attribute.Value = "true";
        return attribute;
      }

      private XmlNode PrepareSystemWebNode()
      {
        var systemWebNode = document.CreateNode(XmlNodeType.Element, "system.web", null);
        systemWebNode.AppendChild(CreateCompilationNode());
        return systemWebNode;
      }
    }
  }
}
