/*
 * Shows DotVVM compilation errors in the Visual Studio Error List. Nothing happens until
 * Initialize subscribes to the compiler manager's CompilationFinished event. Each finished
 * compilation is then handled off the caller's thread: the code moves to the UI thread, drops
 * every task it added before and adds one error task per DotvvmCompilationException with a
 * message. The tasks carry their project, so activating one opens the file, resolved against the
 * project directory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Framework.Compilation;
using DotVVM.Integration.VisualStudio.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace DotVVM.Integration.VisualStudio.Compiler.ErrorList
{
    [Export(typeof(ICompilationErrorsListProvider))]
    public class CompilationErrorsListProvider : ICompilationErrorsListProvider
    {
        private readonly DotvvmCompilerManager compilerManager;
        private readonly ProjectSystem.IThreadingService threadingService;
        /// <summary>
        /// This is created here, not imported, so every task it holds was added by this class.
        /// </summary>
        private readonly ErrorListProvider errorListProvider;
        private readonly IProjectSystemService projectSystemService;

        [ImportingConstructor]
        public CompilationErrorsListProvider(
            DotvvmCompilerManager compilerManager, 
            SVsServiceProvider serviceProvider, 
            ProjectSystem.IThreadingService threadingService,
            IProjectSystemService projectSystemService)
        {
            this.compilerManager = compilerManager;
            this.threadingService = threadingService;
            this.projectSystemService = projectSystemService;
            this.errorListProvider = new ErrorListProvider(serviceProvider);
        }

        public void Initialize()
        {
            // Each call adds another handler, so this is expected to run once.
            compilerManager.CompilationFinished += CompilationFinished;
        }

        private void CompilationFinished(ProjectInfo project, CompilationOutput compilationOutput)
        {
            // This is fire-and-forget, so the compiler's event returns without waiting for the
            // Error List to update.
            threadingService.RunNonBlocking(async () =>
            {
                await PresentCompilationErrorsAsync(project, compilationOutput);
            });
        }

        private async Task PresentCompilationErrorsAsync(ProjectInfo project, CompilationOutput compilationOutput)
        {
            // Error List tasks and the solution service are used on the UI thread. The
            // AssertUiThread checks in the helpers rely on this switch happening first.
            await threadingService.SwitchToUiThreadAsync();

            // clear all errors
            ClearErrors();

            // get hierarchy
            var hierarchy = await GetHierarchyForProjectAsync(project);
            
            // for all errors
            foreach (var file in compilationOutput.Files)
            {
                // Only DotvvmCompilationException entries with a non-empty message become tasks;
                // other exception types and null entries are skipped.
                foreach (var error in file.Value.Errors.OfType<DotvvmCompilationException>().Where(e => !string.IsNullOrEmpty(e?.Message)))
                {
                    // create error task
                    var task = CreateCompilationErrorTask(project, error, file, hierarchy);
                    errorListProvider.Tasks.Add(task);
                }
            }
            errorListProvider.Show();
        }

        private CompilationErrorTask CreateCompilationErrorTask(ProjectInfo project, DotvvmCompilationException error, KeyValuePair<string, FileCompilationOutput> file, IVsHierarchy hierarchy)
        {
            threadingService.AssertUiThread();

            // A missing line or column becomes 0.
            var task = new CompilationErrorTask(project)
            {
                ErrorCategory = TaskErrorCategory.Error,
                Text = error.Message,
                Line = error.LineNumber.GetValueOrDefault(),
                Column = error.ColumnNumber.GetValueOrDefault(),
                Document = file.Key,
                HelpKeyword = error.Message,
                HierarchyItem = hierarchy
            };
            // Every handler attached here is detached in ClearErrors before the task list is
            // emptied.
            task.Navigate += GoToError;

            return task;
        }

        private void ClearErrors()
        {
            // Handlers are removed before Clear while the tasks are still reachable through the
            // collection.
            foreach (var task in errorListProvider.Tasks.OfType<CompilationErrorTask>())
            {
                task.Navigate -= GoToError;
            }
            // This removes all tasks, so the list shows only the latest compilation's errors, even
            // if an earlier one came from another project.
            errorListProvider.Tasks.Clear();
        }

        private async Task<IVsHierarchy> GetHierarchyForProjectAsync(ProjectInfo project)
        {
            threadingService.AssertUiThread();

            // The hierarchy stays null if the solution service is unavailable or no project
            // matches the unique name. Tasks are still created with a null HierarchyItem.
            IVsHierarchy hierarchy = null;
            (await AsyncServiceProvider.GlobalProvider.GetServiceAsync(typeof(SVsSolution)) as IVsSolution)
                ?.GetProjectOfUniqueName(project.UniqueName, out hierarchy);
            return hierarchy;
        }

        private void GoToError(object s, EventArgs e)
        {
            threadingService.RunNonBlocking(async () =>
            {
                if (s is CompilationErrorTask task)
                {
                    // Path.Combine returns the document unchanged when it is already absolute.
                    // Otherwise it is resolved under the project directory.
                    var filePath = Path.Combine(task.Project.ProjectDirectory, task.Document);
                    await projectSystemService.ChangeActiveWindowToAsync(filePath, null);
                }
            });
        }
    }

    /// <summary>
    /// Keeps the owning project on the task so navigation can build the file path from its
    /// directory.
    /// </summary>
    public class CompilationErrorTask : ErrorTask
    {
        public ProjectInfo Project { get; }
        public CompilationErrorTask(ProjectInfo project)
        {
            this.Project = project;
        }
    }
}
