/*
 * Handles a testing-server message that builds either the whole solution or one named project
 * through the DTE automation model. It blocks until the build finishes and returns true when
 * LastBuildInfo reports zero projects that failed to build.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using DotVVM.Integration.VisualStudio.UITestingHelper.Messages;
using EnvDTE;

namespace DotVVM.Integration.VisualStudio.Testing.Handlers
{
    [Export(typeof(ITestingServerMessageHandler))]
    public class BuildProjectHandler : TestingServerMessageHandler<BuildProjectMessage>
    {
        private readonly IRawDTEProvider dteProvider;

        [ImportingConstructor]
        public BuildProjectHandler(IRawDTEProvider dteProvider)
        {
            this.dteProvider = dteProvider;
        }

        protected override async Task<object> ProcessMessageCoreAsync(BuildProjectMessage message)
        {
            var solution = await GetDteSolutionAsync(dteProvider);
            // A null or empty name means the whole solution is built.
            if (string.IsNullOrEmpty(message.Name))
            {
                solution.SolutionBuild.Build(WaitForBuildToFinish: true);
            }
            else
            {
                var activeConfiguration = solution.SolutionBuild.ActiveConfiguration;
                // Resolves the name to the project's UniqueName, which BuildProject takes. If no
                // single top-level project has that name, the raw name is passed on as it is.
                var projectName = GetProjectByName(message.Name, solution)?.UniqueName ?? message.Name
                    ?? throw new System.Exception("Project name not found");
                solution.SolutionBuild.BuildProject(activeConfiguration.Name, projectName, WaitForBuildToFinish: true);
            }
            return solution.SolutionBuild.LastBuildInfo == 0;
        }

        private Project? GetProjectByName(string messageName, Solution solution)
        {
            // Only the solution's top-level Projects collection is searched. SingleOrDefault
            // throws if two of those projects share the name.
            return solution.Projects.OfType<Project>().SingleOrDefault(p => p.Name == messageName);
        }
    }
}
