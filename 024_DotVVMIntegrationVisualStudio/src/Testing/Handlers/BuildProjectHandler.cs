/*
 * Builds either the whole solution or one project for a test client and answers whether the build
 * succeeded.
 */
using System;
using System.Linq;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using DotVVM.Integration.VisualStudio.UITestingHelper.Messages;
using EnvDTE;
using EnvDTE80;

namespace DotVVM.Integration.VisualStudio.Testing.Handlers
{
    [System.ComponentModel.Composition.Export(typeof(ITestingServerMessageHandler))]
    public class BuildProjectHandler : TestingServerMessageHandler<BuildProjectMessage>
    {
        private readonly IRawDTEProvider dteProvider;

        [System.ComponentModel.Composition.ImportingConstructor]
        public BuildProjectHandler(IRawDTEProvider dteProvider)
        {
            this.dteProvider = dteProvider;
        }

        protected override object ProcessMessageCore(BuildProjectMessage message)
        {
            if (string.IsNullOrEmpty(message.Name))
            {
                // An empty or missing name builds the entire solution. The true argument waits for
                // the build to finish, so LastBuildInfo below reflects this build.
                dteProvider.RawDTE.Solution.SolutionBuild.Build(true);
            }
            else
            {
                var configuration = dteProvider.RawDTE.Solution.SolutionBuild.ActiveConfiguration;
                // A display name is mapped to the project's UniqueName. When no project has that
                // name, the given text is passed through unchanged, so a UniqueName can also be
                // sent directly.
                var projectName = GetProjectByName(message.Name)?.UniqueName ?? message.Name;

                if (projectName == null) {
                    throw new Exception("Project name not found");
                }

                dteProvider.RawDTE.Solution.SolutionBuild.BuildProject(configuration.Name, projectName, true);
            }

            // LastBuildInfo counts the projects that failed, so 0 means success.
            return dteProvider.RawDTE.Solution.SolutionBuild.LastBuildInfo == 0;
        }

        private Project GetProjectByName(string messageName)
        {
            // SingleOrDefault throws if two top-level projects share the name.
            return dteProvider.RawDTE.Solution.Projects.OfType<Project>().SingleOrDefault(p => p.Name == messageName);
        }
    }
}
