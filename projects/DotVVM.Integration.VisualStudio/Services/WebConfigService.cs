/*
 * Adds a compilation section to the current project's web.config, creating any missing parts. The
 * public method finds the project file and, only if a web.config sits next to it, loads it, passes
 * it to ConfigBuilder and saves it back. ConfigBuilder works down from system.web to compilation
 * to assemblies, creating the first missing level along with everything below it. It sets
 * debug="true" and adds the netstandard assembly entry, plus System.Runtime for older .NET
 * Framework targets.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Runtime.Versioning;
using System.Xml;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;

namespace DotVVM.Integration.VisualStudio.Services
{
    /// <summary>
    /// Exported through MEF, with ProjectService supplied by the importing constructor.
    /// </summary>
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
            
            var projectInfo = projectService.GetProjectInfo();
            // With no project information there is no path to work from, so the file is left
            // alone.
            if (projectInfo.IsEmpty())
            {
                return;
            }
            
            // The file must be named web.config in the project's folder; if it is absent, no file
            // is created.
            var webConfigPath = Path.GetDirectoryName(projectInfo.FileName) + @"\web.config";
            if (File.Exists(webConfigPath))
            {
                var document = new XmlDocument();
                document.Load(webConfigPath);
                // The whole document is changed in memory first and is written back only after
                // UpdateDocument returns.
                new ConfigBuilder(document, targetFramework).UpdateDocument();
                document.Save(webConfigPath);
            }
        }

        /// <summary>
        /// Holds one loaded document and the target framework, and builds every new node from that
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

            internal void UpdateDocument()
            {
                // The "//" queries pick the first matching element anywhere in the file, not just
                // under the root.
                var systemWebNode = document.SelectSingleNode("//system.web");
                if (systemWebNode != null)
                {
                    var compilationNode = document.SelectSingleNode("//system.web/compilation");
                    if (compilationNode != null)
                    {
                        // XmlAttributeCollection.Append replaces any existing attribute of the
                        // same name, so an existing debug value becomes "true" rather than being
                        // duplicated.
                        compilationNode.Attributes.Append(CreateDebugAttribute());
                        var assembliesNode = document.SelectSingleNode("//system.web/compilation/assemblies");

                        if (assembliesNode != null)
                        {
                            // Only entries whose assembly is not already listed are appended, so a
                            // second run adds no further copies.
                            AddAssemblies(assembliesNode);
                        }
                        else
                        {
                            // A new assemblies element arrives already filled by AddAssemblies.
                            compilationNode.AppendChild(CreateAssembliesNode());
                        }
                    }
                    else
                    {
                        var newCompilationNode = CreateCompilationNode();
                        systemWebNode.AppendChild(newCompilationNode);
                    }
                }
                else
                {
                    var root = PrepareSystemWebNode();
                    (document.DocumentElement ?? (XmlNode)document).AppendChild(root);
                }
            }

            private XmlNode CreateAddNetstandardNode()
            {
                var assemblyAttribute = document.CreateAttribute("assembly");
                // The assembly attribute holds a full strong name; HasAssembly compares only the
                // part before the first comma.
                assemblyAttribute.Value = "netstandard, Version=2.0.0.0, Culture=neutral, PublicKeyToken=cc7b13ffcd2ddd51";

                var addNode = document.CreateNode(XmlNodeType.Element, "add", null);
                addNode.Attributes.Append(assemblyAttribute);

                return addNode;
            }

            private XmlNode CreateAddSystemRuntimeNode()
            {
                var assemblyAttribute = document.CreateAttribute("assembly");
                assemblyAttribute.Value = "System.Runtime, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";

                var addNode = document.CreateNode(XmlNodeType.Element, "add", null);
                addNode.Attributes.Append(assemblyAttribute);

                return addNode;
            }

            private void AddAssemblies(XmlNode assemblies)
            {
                // True only for .NET Framework targets whose version is below 4.6.0.1. For
                // example, 4.6 (Build -1) is below it, so System.Runtime is added, while 4.6.1
                // (Build 1 > 0) and 4.7.2 are not.
                var addSystemRuntime = String.Equals(targetFramework.Identifier, ".NETFramework",
                                           StringComparison.OrdinalIgnoreCase) &&
                                       targetFramework.Version < new Version(4, 6, 0, 1);
                
                // netstandard is always ensured, whatever the target framework.
                if (!HasAssembly(assemblies, "netstandard"))
                {
                    assemblies.AppendChild(CreateAddNetstandardNode());
                }
                if (addSystemRuntime && !HasAssembly(assemblies, "System.Runtime"))
                {
                    assemblies.AppendChild(CreateAddSystemRuntimeNode());
                }
            }

            private static bool HasAssembly(XmlNode assemblies, string assemblyName)
            {
                foreach (XmlNode node in assemblies.ChildNodes)
                {
                    // Only "add" elements with an assembly attribute count; comments and other
                    // child nodes give null and are skipped.
                    var value = node.Name == "add" ? node.Attributes?["assembly"]?.Value : null;
                    if (value != null && value.Split(',')[0].Trim().Equals(assemblyName, StringComparison.OrdinalIgnoreCase))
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
                // FrameworkName.Version has no "v" prefix, so a ".NETFramework,Version=v4.7.2"
                // target writes "4.7.2".
                targetFrameworkAttribute.Value = targetFramework.Version.ToString();

                compilationNode.Attributes.Append(CreateDebugAttribute());
                compilationNode.Attributes.Append(targetFrameworkAttribute);

                var assembliesNode = CreateAssembliesNode();
                compilationNode.AppendChild(assembliesNode);

                return compilationNode;
            }

            private XmlAttribute CreateDebugAttribute()
            {
                var debugAttribute = document.CreateAttribute("debug");
                debugAttribute.Value = "true";
                return debugAttribute;
            }

            /// <summary>
            /// Used only when the file has no system.web at all; the new element already holds a
            /// complete compilation section.
            /// </summary>
            private XmlNode PrepareSystemWebNode()
            {
                var systemWebNode = document.CreateNode(XmlNodeType.Element, "system.web", null);

                var compilationNode = CreateCompilationNode();
                systemWebNode.AppendChild(compilationNode);

                return systemWebNode;
            }
        }
    }
}
