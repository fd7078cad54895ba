using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Common.Data;
using Newtonsoft.Json;

namespace DotVVM.Integration.VisualStudio.Installer.Executors
{
    /// <summary>
    /// Base for install and uninstall executors. It runs steps against a shared state and forwards
    /// progress to subscribers.
    /// </summary>
    public abstract class ExecutorBase : IAsyncExecutor
    {
        /// <summary>
        /// Performs installer operations.
        /// </summary>
        public abstract Task Execute();

        /// <summary>
        /// Gets or sets the Visual Studio version associated with the installer.
        /// </summary>
        public VisualStudioVersionInfo Version { get; set; }
        
        /// <summary>
        /// All steps receive the same state instance, so values set by one step, such as paths or
        /// flags, are visible to later steps.
        /// </summary>
        protected Task ExecuteStep<T>(T state, ExecutorStepBase<T> step)
        {
            return step.Execute(state);
        }

        /// <summary>
        /// By default there is nothing to run after installation. Overrides yield actions instead.
        /// </summary>
        public virtual IEnumerable<Action> GetAfterInstallTasks()
        {
            return Enumerable.Empty<Action>();
        }

        /// <summary>
        /// Occurs when progress of executing has changed.
        /// </summary>
        public event Action<double, InstallationProgress> ProgressChanged;

        /// <summary>
        /// Invokes <see cref="ProgressChanged">ProgressChanged</see> event.
        /// </summary>
        /// <param name="percent">Current progress value (from 0 to 100).</param>
        /// <param name="progress"><see cref="InstallationProgress">InstallationProgress</see> value representing the installation stage.</param>
        public void OnProgressChanged(double percent, InstallationProgress progress)
        {
            // With no subscribers this does nothing.
            ProgressChanged?.Invoke(percent, progress);
        }
    }
}
