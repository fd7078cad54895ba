/*
 * Base for every install and uninstall step. Execute stores the shared state object, runs the
 * subclass's ExecuteCore, and logs entry, exit and the state as indented JSON. On any exception it
 * passes the error to Diagnostics.TrackException, logs the state and rethrows. The executor's
 * await then fails and its remaining steps don't run.
 */
using System;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Helpers;
using DotVVM.Integration.VisualStudio.Installer.Logging;
using Newtonsoft.Json;

namespace DotVVM.Integration.VisualStudio.Installer.Executors
{
    public abstract class ExecutorStepBase<T>
    {
        protected abstract Task ExecuteCore();

        public T State { get; private set; }

        public async Task Execute(T state)
        {
            try
            {
                Diagnostics.LogLocally(string.Format("Entering step {0}...", GetType()));
                State = state;
                await ExecuteCore();
                Diagnostics.LogLocally(string.Format("Step {0} finished.", GetType()));
                Diagnostics.LogLocally($"Current State: \r\n{JsonConvert.SerializeObject(State, Formatting.Indented)}\r\n");
            }
            catch (Exception ex)
            {
                Diagnostics.TrackException(exception: ex, errorCode: ex.HResult, message: ex.Message);
                Diagnostics.LogLocally(string.Format("Step {0} failed.", GetType()));
                Diagnostics.LogLocally($"Current State: \r\n{JsonConvert.SerializeObject(State, Formatting.Indented)}\r\n");
                throw;
            }
        }
    }
}
