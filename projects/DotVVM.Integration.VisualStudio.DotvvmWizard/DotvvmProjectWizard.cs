/*
 * Visual Studio drives this wizard in order: RunStarted, then ProjectFinishedGenerating, then
 * RunFinished. RunStarted builds ViewModel from the template's replacement parameters and stores
 * the automation object in the static DTEHelper.DTE. The later calls read ViewModel, so they need
 * RunStarted to have run first. ProjectFinishedGenerating writes the sample files, then adds the
 * references, LibMan libraries and NuGet packages that the chosen generator reports.
 */
using System;
using System.Collections.Generic;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Helpers;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Nuget;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Samples;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Samples.Base;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Shared.Libman;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Templates;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples;
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.TemplateWizard;
using VSLangProj;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard
{
    /// <summary>
    /// The wizard a DotVVM project template names: Visual Studio calls it while it creates the
    /// project. It reads the options from the template parameters, generates the sample files into
    /// the new project and installs the packages the sample needs.
    /// </summary>
    public class DotvvmProjectWizard : IWizard
    {
        public SampleTemplateViewModel ViewModel { get; private set; }

        public void RunStarted(object automationObject, Dictionary<string, string> replacementsDictionary, WizardRunKind runKind, object[] customParams)
        {
            // Only a DTE object replaces DTEHelper.DTE; any other automation object leaves the
            // value from an earlier run in place.
            if (automationObject is DTE dte)
            {
                DTEHelper.DTE = dte;
            }

            ViewModel = TemplateViewModelsMapper.MapSampleTemplateViewModel(replacementsDictionary);
            // A version of 0 means the template parameters gave none, so the major part of Visual
            // Studio's own version is used; for example, "17.0" gives 17.
            if (DTEHelper.DTE != null && ViewModel.VisualStudioVersion == 0)
            {
                ViewModel.VisualStudioVersion = Version.Parse(DTEHelper.DTE.Version).Major;
            }
        }

        public void ProjectFinishedGenerating(Project project)
        {
            // The EnvDTE project is passed as IProject, the form GenerateSample takes.
            var dependencies = GenerateSample(new ProjectWrapper(project));
            InstallDependencies(project, dependencies);
        }

        /// <summary>
        /// Generates the sample files into <paramref name="project"/> and returns what the sample needs
        /// besides its files.
        /// </summary>
        public ProjectDependencies GenerateSample(IProject project)
        {
            // The AspNetCore flag picks the generator here and the usage label in RunFinished.
            ISampleGenerator generator = ViewModel.AspNetCore ? new AspNetCoreSampleGenerator() : new OwinSampleGenerator();
            generator.GenerateSample(project, ViewModel);
            return generator.GetDependencies(ViewModel);
        }

        public void ProjectItemFinishedGenerating(ProjectItem projectItem)
        {
        }

        public bool ShouldAddProjectItem(string filePath)
        {
            return true;
        }

        public void BeforeOpeningFile(ProjectItem projectItem)
        {
        }

        public void RunFinished()
        {
            TemplateUsageLogger.LogProjectTemplateUsage(ViewModel.AspNetCore ? "AspNetCore" : "Owin");
        }

        private static void InstallDependencies(Project project, ProjectDependencies dependencies)
        {
            // Assembly references are added only when the project exposes a VSProject; otherwise
            // they are skipped without notice.
            if (dependencies.ReferencedAssemblies.Count > 0 && project.Object is VSProject vsProject)
            {
                foreach (var assembly in dependencies.ReferencedAssemblies)
                {
                    vsProject.References.Add(assembly);
                }
            }

            if (dependencies.LibmanPackages.Count > 0)
            {
                // Each library lands under wwwroot/lib; for example, jquery 3.4.1 goes to
                // wwwroot/lib/jquery/.
                new LibmanPackageManager(project).InstallPackages("wwwroot", dependencies.LibmanPackages);
            }

            var installer = new NugetInstallerService();
            // Run blocks this thread until every package is installed, one after another in list
            // order, so the save below comes after all installs.
            ThreadHelper.JoinableTaskFactory.Run(async () =>
            {
                foreach (var package in dependencies.NugetPackages)
                {
                    await installer.InstallPackage(project, package);
                }
            });

            project.Save();
        }
    }
}
