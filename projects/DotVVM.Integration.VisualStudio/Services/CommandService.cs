/*
 * Serves commands that inspect the project selected in the IDE and start adding DotVVM to it. The
 * inspecting methods read the first selected item through the DTE, so their results depend on the
 * current selection, and they return a default value when that item has no project. Adding the
 * framework is delegated to a new AddDotvvmOperation built from the same injected services.
 * Whether a project is Core comes from its target framework moniker; whether it is a web
 * application comes from its aggregate project type guids for .NET Framework projects, or from the
 * Sdk attribute of the project file otherwise.
 */
using System;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.Common.Helpers;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Helpers;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Nuget;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using Version = System.Version;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.Xml;
using DotVVM.Integration.VisualStudio.Compiler;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.Services
{
    /// <summary>
    /// [Export] lets MEF supply this class; the importing constructor receives every service that
    /// AddDotvvmOperation needs.
    /// </summary>
    [Export]
    public class CommandService
    {
        private readonly NugetService nugetService;
        private readonly IDialogsHelper dialogsHelper;
        private readonly ProjectService projectService;
        private readonly StartupService startupService;
        private readonly WebConfigService webConfigService;
        private readonly IReportingService reportingService;
        private readonly IProjectSystemService projectSystemService;
        private readonly ICompilerLogger logger;
        private readonly IThreadingService threadingService;

        [ImportingConstructor]
        public CommandService(
            ProjectService projectService,
            NugetService nugetService,
            IDialogsHelper dialogsHelper, StartupService startupService,
            WebConfigService webConfigService,
            IReportingService reportingService,
            IProjectSystemService projectSystemService,
            ICompilerLogger logger,
            IThreadingService threadingService
            )
        {
            this.projectService = projectService;
            this.nugetService = nugetService;
            this.webConfigService = webConfigService;
            this.startupService = startupService;
            this.reportingService = reportingService;
            this.dialogsHelper = dialogsHelper;
            this.projectSystemService = projectSystemService;
            this.logger = logger;
            this.threadingService = threadingService;
        }

        /// <summary>
        /// The operation takes the framework as its first argument, unlike this method. No result
        /// comes back; progress and failures are shown by the operation's dialog and warnings.
        /// </summary>
        public void AddDotvvmPackage(bool isCore, Guid projectGuidId, string fullName, System.Runtime.Versioning.FrameworkName targetFramework)
        {
            var operation = new AddDotvvmOperation(projectSystemService, logger, reportingService, nugetService, startupService, webConfigService, projectService, threadingService);
            operation.AddDotvvmPackage(targetFramework, isCore, projectGuidId, fullName);
        }

        public ProjectInfo GetCurrentProject()
        {
            // Uses the first selected item; if it has no project, the default (empty) ProjectInfo
            // is returned.
            var dteProject = DTEHelper.DTE.SelectedItems.Item(1)?.Project;
            if (dteProject == null)
            {
                return default(ProjectInfo);
            }

            // The project lookup is async; RunBlocking waits for it so callers receive a plain
            // ProjectInfo.
            return this.threadingService.RunBlocking(async () =>
            {
                return await projectSystemService.GetProjectInfoByUniqueNameAsync(dteProject.UniqueName);
            });
        }

        public void SaveProjectInfo()
        {
            var projectInfo = GetCurrentProject();
            // When nothing is selected, a default ProjectInfo is stored under the dialog key.
            this.dialogsHelper.UpdateDialogValue(DialogsGuid.ProjectInfoManageDotvvm, projectInfo);
        }

        public bool IsProjectNetCore()
        {
            var project = DTEHelper.DTE.SelectedItems.Item(1)?.Project;
            if (project == null)
            {
                return false;
            }

            // Any moniker without "Framework" counts as Core. Example:
            // ".NETFramework,Version=v4.7.2" contains it and gives false;
            // ".NETCoreApp,Version=v6.0" gives true.
            return project.Properties.Item("TargetFrameworkMoniker").Value.ToString().Contains("Framework") == false;
        }

        /// <summary>
        /// Passing isProjectNetCore skips the selection lookup that IsProjectNetCore would repeat;
        /// false is returned when there is no project or no web marker is found.
        /// </summary>
        public bool IsProjectWebApplication(bool? isProjectNetCore = null)
        {
            if (isProjectNetCore == null)
            {
                isProjectNetCore = this.IsProjectNetCore();
            }

            var project = DTEHelper.DTE.SelectedItems.Item(1)?.Project;
            if (project == null)
            {
                return false;
            }

            if (isProjectNetCore == false)
            {
                if ((Microsoft.VisualStudio.Shell.ServiceProvider.GlobalProvider.GetService(typeof(IVsSolution)) as IVsSolution).GetProjectOfUniqueName(project.UniqueName, out var hierarchy) == VSConstants.S_OK)
                {
                    if ((hierarchy as IVsAggregatableProject).GetAggregateProjectTypeGuids(out var projectTypeGuids) == VSConstants.S_OK)
                    {
                        // The fixed guid is matched case-insensitively anywhere in the project's
                        // aggregate type guid string.
                        if (projectTypeGuids.ToUpperInvariant().Contains("{349C5851-65DF-11DA-9384-00065B846F21}".ToUpperInvariant()))
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                //check if Web project            
                var xmlDoc = new XmlDocument();
                // With no resolver, DTDs and external entities referenced by the project file are
                // not fetched while loading.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(project.FullName);
                // The XPath has no namespace prefix, so it matches only a root Project element
                // without an XML namespace.
                var projectElem = xmlDoc.DocumentElement?.SelectSingleNode("/Project");
                if (projectElem?.Attributes != null)
                {
                    var sdk = projectElem.Attributes["Sdk"]?.InnerText;
                    // Only the exact Sdk attribute value Microsoft.NET.Sdk.Web counts; any other
                    // SDK value, or no Sdk attribute, gives false.
                    if (!string.IsNullOrEmpty(sdk) && sdk == "Microsoft.NET.Sdk.Web")
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool ReportMinimalFrameworkVersionRequirement(System.Runtime.Versioning.FrameworkName targetFramework)
        {
            // Only .NETFramework targets are compared, case-insensitively by identifier; any other
            // identifier is never under the minimum.
            var isUnderRequiredVersion = string.Equals(targetFramework.Identifier, ".NETFramework", StringComparison.OrdinalIgnoreCase) && targetFramework.Version < Version.Parse(NugetPackage.MinDotNetFrameworkVersion);

            if (isUnderRequiredVersion)
            {
                reportingService.ReportError("Unsupported .NET Framework version", $"DotVVM requires at least .NET Framework version {NugetPackage.MinDotNetFrameworkVersion}. Please upgrade the project to a newer version of the .NET Framework.");
            }

            // True means the target is unsupported and the error has already been reported.
            return isUnderRequiredVersion;
        }

        
    }
}
