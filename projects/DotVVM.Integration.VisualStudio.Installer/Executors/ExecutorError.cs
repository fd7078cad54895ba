using System;

namespace DotVVM.Integration.VisualStudio.Installer.Executors
{
    /// <summary>
    /// Represents an error that may occur during <see cref="IAsyncExecutor.Execute">IAsyncExecutor.Execute</see> operation.
    /// </summary>
    public class ExecutorError
    {
        /// <summary>
        /// Gets or sets the exception occurred during installation.
        /// </summary>
        public Exception Exception { get; set; }

        /// <summary>
        /// Gets or sets the executor which caused the exception.
        /// </summary>
        public ExecutorBase Executor { get; set; }
    }
}
