/*
 * Provides the checks and actions that the extension's DotVVM commands run against the project
 * currently selected in Visual Studio. The MEF-imported services are stored and, for installation,
 * handed to a new AddDotvvmOperation on each call. Project detection reads the first selected item
 * through the DTE automation object. The framework kind comes from the target framework moniker.
 * The web-application kind comes either from the solution's aggregate project type GUIDs or from
 * the project file's Sdk attribute.
 */
using System.ComponentModel.Composition;
using System.Runtime.Versioning;
using DotVVM.Integration.VisualStudio.Common.Helpers;
using DotVVM.Integration.VisualStudio.Compiler;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Helpers;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using DotVVM.Integration.VisualStudio.ProjectSystem.Exceptions;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.Xml;

namespace DotVVM.Integration.VisualStudio.Services
{
    [Export]
    public class CommandService
    {
        // Fields

        private readonly NugetService nugetService;
        private readonly IDialogsHelper dialogsHelper;
        private readonly ProjectService projectService;
        private readonly StartupService startupService;
        private readonly WebConfigService webConfigService;
        private readonly IReportingService reportingService;
        private readonly ProjectSystemInfoFactory projectSystemInfoFactory;
        private readonly IProjectSystemService projectSystemService;
        private readonly ICompilerLogger logger;
        private readonly IThreadingService threadingService;

        // Constuctors

        [ImportingConstructor]
        public CommandService(
            ProjectService projectService,
            NugetService nugetService,
            IDialogsHelper dialogsHelper,
            StartupService startupService,
            WebConfigService webConfigService,
            IReportingService reportingService,
            ProjectSystemInfoFactory projectSystemInfoFactory,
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
            this.projectSystemInfoFactory = projectSystemInfoFactory;
            this.projectSystemService = projectSystemService;
            this.logger = logger;
            this.threadingService = threadingService;
        }

        // Public Methods

        public bool HasProjectDotvvmInstalled(bool isCore)
        {
            return this.projectService.HasProjectDotvvmPackage(isCore);
        }

        public void AddDotvvmPackage(bool isCore, string uniqueName, string fullName, FrameworkName targetFramework)
        {
            // A new operation per call, so each installation gets its own wait dialog field.
            var operation = new AddDotvvmOperation(projectSystemService, logger, reportingService, nugetService, startupService, webConfigService, projectService, threadingService);
            operation.AddDotvvmPackage(targetFramework, isCore, uniqueName, fullName);
        }

        public ProjectInfo? GetProject()
        {
            // DTE collections are 1-based, so Item(1) is the first selected item. A selection with
            // no Project yields null, which is passed on to CreateInfo.
            var commandBaseSelectedItem = DTEHelper.DTE. // get project, of which it's item is selected
                SelectedItems.Item(1);
            var commandBaseCurrentProject = commandBaseSelectedItem?.Project;
            var projectInfo = projectSystemInfoFactory.CreateInfo(commandBaseCurrentProject);

            return projectInfo;
        }

        public string? GetProjectUniqueName()
        {
            return this.GetProject()?.UniqueName;
        }

        public void SaveProjectInfo()
        {
            ProjectInfo projectInfo = this.GetProject();
            // add project info to dialog values so that we have access to it in read only version of the extension
            dialogsHelper.UpdateDialogValue(DialogsGuid.ProjectInfoManageDotvvm, projectInfo);
        }

        public bool IsProjectNetCore()
        {
            EnvDTE.Project? commandBaseCurrentProject = DTEHelper.DTE.SelectedItems.Item(1)?.Project;
            if (commandBaseCurrentProject == null)
            {
                return false;
            }

            // Classification is by moniker text. ".NETFramework,Version=v4.7.2" contains
            // "Framework" and gives false, while ".NETCoreApp,Version=v3.1" gives true.
            var test = commandBaseCurrentProject.Properties.Item("TargetFrameworkMoniker").Value.ToString();
            if (test.Contains("Framework"))
            {
                return false;
            }
            return true;
        }

        public bool IsProjectWebApplication(bool? isProjectNetCore = null)
        {
            // Callers that already know the framework kind can pass it and skip this lookup.
            if (isProjectNetCore == null)
            {
                isProjectNetCore = this.IsProjectNetCore();
            }

            EnvDTE.Project? commandBaseCurrentProject = DTEHelper.DTE.SelectedItems.Item(1)?.Project;
            if (commandBaseCurrentProject == null)
            {
                return false;
            }

            if (isProjectNetCore == false)
            {
                IVsHierarchy hierarchy;
                var vsSolution = (IVsSolution)ServiceProvider.GlobalProvider.GetService(typeof(IVsSolution));
                string projectTypeGuids;
                // A .NET Framework project counts as a web application only if all three steps
                // succeed. Its hierarchy must be found by unique name, its aggregate type GUIDs
                // must be read, and their upper-cased list must contain this fixed GUID.
                if (vsSolution.GetProjectOfUniqueName(commandBaseCurrentProject.UniqueName, out hierarchy) == VSConstants.S_OK
                    && ((IVsAggregatableProject)hierarchy).GetAggregateProjectTypeGuids(out projectTypeGuids) == VSConstants.S_OK
                    && projectTypeGuids.ToUpper().Contains("{349C5851-65DF-11DA-9384-00065B846F21}"))
                {
                    return true;
                }
            }
            else
            {
                // The project file is loaded from disk. The root Project element's Sdk attribute
                // must equal Microsoft.NET.Sdk.Web exactly; a missing attribute or any other SDK
                // gives false.
                XmlDocument doc = new XmlDocument();
                doc.Load(commandBaseCurrentProject.FullName);
                XmlNode? rootNode = doc.DocumentElement?.SelectSingleNode("/Project");
                if (rootNode?.Attributes != null)
                {
                    string? sdkAttribute = rootNode.Attributes["Sdk"]?.InnerText;
                    if (!string.IsNullOrEmpty(sdkAttribute) && sdkAttribute == "Microsoft.NET.Sdk.Web")
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool ReportMinimalFrameworkVersionRequirement(FrameworkName targetFramework)
        {
            // True, with an error reported, only for .NET Framework below 4.5.0.1. Version(4,5)
            // has build -1, so it is reported. Version(4,5,1) has build 1, which is greater than
            // 0, so it passes. Any identifier other than .NETFramework gives false.
            var isOk = string.Equals(targetFramework.Identifier, ".NETFramework", StringComparison.OrdinalIgnoreCase)
                && targetFramework.Version < new Version(4, 5, 0, 1);

            if (isOk)
            {
                this.reportingService.ReportError("Unsupported .NET Framework version", "DotVVM requires at least .NET Framework version 4.5.1. Please upgrade the project to a newer version of the .NET Framework.");
            }

            return isOk;
        }
    }
}
