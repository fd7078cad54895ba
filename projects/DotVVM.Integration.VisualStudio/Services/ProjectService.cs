/*
 * Checks package references by reading the project file chosen in the DotVVM management dialog as
 * XML, and adds generated Startup and DotvvmStartup files to a project. SDK-style .NET Core
 * project files are searched for PackageReference elements without a namespace, while classic .NET
 * Framework project files are searched for assembly Reference elements in the MSBuild namespace.
 * Each check reports whether a match was found and, where it can, the major.minor version.
 */
using DotVVM.Integration.VisualStudio.Common.Helpers;
using DotVVM.Integration.VisualStudio.Common.Templates;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;

namespace DotVVM.Integration.VisualStudio.Services
{
    [Export]
    public class ProjectService
    {
        private readonly IDialogsHelper dialogsHelper;
        private readonly IProjectSystemService projectSystemService;
        private const string DotvvmStartupFileName = "DotvvmStartup.cs";
        private const string StartupFileName = "Startup.cs";

        [ImportingConstructor]
        public ProjectService(IProjectSystemService projectSystemService, IDialogsHelper dialogsHelper)
        {
            this.projectSystemService = projectSystemService;
            this.dialogsHelper = dialogsHelper;
        }

        internal bool HasProjectDotvvmPackage(bool isCore)
        {
            return HasProjectDotvvmPackage(isCore, out _);
        }

        /// <summary>
        /// majorMinorVersion stays null when no project is selected or no reference matches.
        /// </summary>
        internal bool HasProjectDotvvmPackage(bool isCore, out string majorMinorVersion)
        {
            majorMinorVersion = null;
            var hasDotvvmPackage = false;
            var document = this.GetActiveProjectDocument();
            if (document != null)
            {
                // ASP.NET Core projects are checked by NuGet package id, while OWIN projects are
                // checked by the name of the referenced assembly.
                hasDotvvmPackage = isCore
                     ? HasPackageReference(document, "//ItemGroup/PackageReference", "DotVVM.AspNetCore", true, out majorMinorVersion)
                     : HasPackageReference(document, "//a:ItemGroup/a:Reference", "DotVVM.Framework.Hosting.Owin", false, out majorMinorVersion);
            }

            return hasDotvvmPackage;
        }

        /// <summary>
        /// isCore selects the XPath style: plain for SDK-style files, prefix "a" bound to the
        /// MSBuild namespace for classic files.
        /// </summary>
        private static bool HasPackageReference(XmlDocument document, string nodesPath, string frameworkName, bool isCore, out string majorMinorVersion)
        {
            majorMinorVersion = null;
            IEnumerable<XmlNode> itemGroupNodes;
            if (isCore)
            {
                itemGroupNodes = document.DocumentElement?.SelectNodes(nodesPath)?.OfType<XmlNode>();
            }
            else
            {
                var namespaceManager = new XmlNamespaceManager(document.NameTable);
                namespaceManager.AddNamespace("a", "http://schemas.microsoft.com/developer/msbuild/2003");
                itemGroupNodes = document.DocumentElement?.SelectNodes(nodesPath, namespaceManager)?.OfType<XmlNode>();
            }

            if (itemGroupNodes != null)
            {
                var packageReference = itemGroupNodes.FirstOrDefault(n => n.Attributes?.OfType<XmlAttribute>().Any(a => a.InnerText.Contains(frameworkName)) == true);
                if (packageReference != null)
                {
                    var versionAttr = packageReference.Attributes?.OfType<XmlAttribute>().FirstOrDefault(a => a.Name == "Version");
                    if (versionAttr != null)
                    {
                        // Splitting on '.' and '-' keeps the first two parts:
                        // Version="4.2.0-preview01" gives "4", "2", "0", "preview01" and yields
                        // "4.2".
                        majorMinorVersion = string.Join(".", versionAttr.Value.Split('.', '-').Take(2));
                        return true;
                    }

                    var includeAttr = packageReference.Attributes?.OfType<XmlAttribute>().FirstOrDefault(a => a.Name == "Include");
                    if (includeAttr != null)
                    {
                        var assemblyName = new System.Reflection.AssemblyName(includeAttr.InnerText);
                        majorMinorVersion = assemblyName.Version != null ? $"{assemblyName.Version.Major}.{assemblyName.Version.Minor}" : null;
                        return true;
                    }
                }
            }

            // A matching node with neither a Version nor an Include attribute is also treated as
            // not found.
            return false;
        }

        private XmlDocument GetActiveProjectDocument()
        {
            var gProjInfo = this.GetProjectInfo();
            if (gProjInfo.IsEmpty())
                return null;

            var document = new XmlDocument();
            // Reads the project file from disk each time it is called, so the result reflects the
            // file as currently saved.
            document.Load(gProjInfo.FullName);
            return document;
        }

        public ProjectInfo GetProjectInfo()
        {
            var gProjInfo = this.dialogsHelper.GetDialogValue<ProjectInfo>(DialogsGuid.ProjectInfoManageDotvvm);
            return gProjInfo;
        }

        internal bool CheckIfPackageIsInstalled(bool isCore, string packageName)
        {
            return CheckIfPackageIsInstalled(isCore, packageName, out _);
        }

        /// <summary>
        /// Unlike HasProjectDotvvmPackage, this returns true when no project is selected, with
        /// majorMinorVersion left null.
        /// </summary>
        internal bool CheckIfPackageIsInstalled(bool isCore, string packageName, out string majorMinorVersion)
        {
            majorMinorVersion = null;
            var document = this.GetActiveProjectDocument();
            if (document != null)
            {
                if (!isCore)
                    return HasPackageReference(document, "//a:ItemGroup/a:Reference",
                        GetAssemblyNameFromPackageName(packageName),
                        false, out majorMinorVersion);
                else
                    return HasPackageReference(document, "//ItemGroup/PackageReference", packageName, true, out majorMinorVersion);
            }

            return true;
        }

        private string GetAssemblyNameFromPackageName(string packageName)
        {
            // Classic projects reference assemblies, so the Bootstrap package id is mapped to its
            // assembly name; every other name passes through unchanged.
            return packageName.Replace("DotVVM.Controls.Bootstrap", "DotVVM.Framework.Controls.Bootstrap");
        }

        public async Task AddDotvvmStartupToProjectAsync(bool isCore, Guid projectGuidId)
        {
            var projectInfo = await this.projectSystemService.GetProjectInfoByGuidId(projectGuidId);
            // The file goes in the project's root directory under the fixed name DotvvmStartup.cs.
            var fileName = Path.Combine(projectInfo.ProjectDirectory, DotvvmStartupFileName);
            // The wizard's DotvvmStartup template serves both hosting models (the class it writes is
            // the same for OWIN and ASP.NET Core); only the root namespace is filled in.
            var template = new DotvvmWizard.Templates.Samples.AspNetCore.DotvvmStartup();
            template.ViewModel = new DotvvmWizard.Templates.Samples.SampleTemplateViewModel { RootNamespace = projectInfo.GlobalNamespace, AspNetCore = isCore };
            // The generated text is handed to the project system, which adds it to the project
            // identified by projectGuidId.
            await this.projectSystemService.AddFileToProjectAsync(projectGuidId, fileName, template.TransformText(), false);
        }


        /// <summary>
        /// Generates the OWIN Startup.cs in the project's root directory; unlike
        /// AddDotvvmStartupToProjectAsync, the template is given only the root namespace, with no
        /// hosting flag.
        /// </summary>
        public async Task AddStartupToProjectAsync(Guid projectGuidId)
        {
            var projectInfo = await this.projectSystemService.GetProjectInfoByGuidId(projectGuidId);
            var fileName = Path.Combine(projectInfo.ProjectDirectory, StartupFileName);
            var template = new DotvvmWizard.Templates.Samples.Owin.Startup();
            template.ViewModel = new DotvvmWizard.Templates.Samples.SampleTemplateViewModel { RootNamespace = projectInfo.GlobalNamespace };
            await this.projectSystemService.AddFileToProjectAsync(projectGuidId, fileName, template.TransformText(), false);
        }
    }
}
