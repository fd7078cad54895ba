/*
 * Gives lazy, asynchronous access to the DTE2 automation object and raises BuildProjectConfigDone
 * when a project configuration finishes building. DteService is an AsyncLazy. Its first evaluation
 * fetches SDTE from the global async service provider, passes it to RegisterDteEvents and caches
 * it. Adding an event handler starts that evaluation. DTEBuildEventsOn_OnBuildProjConfigDone packs
 * its five arguments into BuildProjectConfigDoneEventArgs and raises the event to the handlers
 * registered at that moment.
 */
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Utilities;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using Microsoft.VisualStudio.Threading;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.Classification;
using DotVVM.Integration.VisualStudio.Common;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    [Export(typeof(IRawDTEProvider))]
    [Export(typeof(IProjectSystemEventsService))]
    [Name("Default Project System Service")]
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Instantiated by ComponentModel.Composition.")]
    public partial class DteProjectSystemEventsService : IRawDTEProvider, IProjectSystemEventsService
    {
        private BuildEvents DTEBuildEvents { get; set; }
        /// <summary>
        /// The value is evaluated at most once; concurrent callers await the same task.
        /// </summary>
        public AsyncLazy<DTE2> DteService { get; }

        /// <summary>
        /// Backing delegate for the custom BuildProjectConfigDone event accessors.
        /// </summary>
        private EventHandler<BuildProjectConfigDoneEventArgs> buildProjectConfigDone;

        /// <summary>
        /// Subscribing fetches the DTE, whose build events are hooked then; no build is reported before.
        /// </summary>
        public event EventHandler<BuildProjectConfigDoneEventArgs> BuildProjectConfigDone
        {
            // The returned task is discarded, so add returns without waiting for the DTE.
            add { buildProjectConfigDone += value; _ = DteService.GetValueAsync(); }
            remove { buildProjectConfigDone -= value; }
        }

        [ImportingConstructor]
        public DteProjectSystemEventsService() {
            // Passing the JoinableTaskFactory lets main-thread callers that block on the value
            // join the evaluation instead of deadlocking.
            DteService = new AsyncLazy<DTE2>(InicializeAsync, ThreadHelper.JoinableTaskFactory);
        }

        private async Task<DTE2> InicializeAsync() {
            var dte = (DTE2)await AsyncServiceProvider.GlobalProvider.GetServiceAsync(typeof(SDTE));
            // A null result is cached like any other value, so later callers get null and event
            // registration is not retried.
            if (dte == null) return null;
            RegisterDteEvents(dte);
            return dte;
        }

        private void DTEBuildEventsOn_OnBuildProjConfigDone(string project, string projectConfig, string platform, string solutionConfig, bool success)
        {
            // With no subscribers the null-conditional call raises nothing.
            buildProjectConfigDone?.Invoke(this, new BuildProjectConfigDoneEventArgs {Platform = platform, ProjectConfig = projectConfig, ProjectName = project, SolutionConfig = solutionConfig, Success = success});
        }

    }
}
