/*
 * Sends compiler log output to the DotVVM output window and is exported through MEF as the
 * ICompilerLogger implementation. Info, error, exception and call-stack output all go through
 * DotvvmOutputWindow.WriteLine, while debug messages are dropped.
 */
using System;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.Compiler;
using DotVVM.Integration.VisualStudio.InfoBarService;

namespace DotVVM.Integration.VisualStudio.VSShared.Compiler
{
    [Export(typeof(ICompilerLogger))]
    public class CompilerLogger : ICompilerLogger
    {
        public void LogInfo(string message)
        {
            DotvvmOutputWindow.WriteLine(message, true);
        }

        /// <summary>
        /// Empty body, so debug-level messages produce no output at all.
        /// </summary>
        public void LogDebug(string message)
        {
        }

        public void LogError(string message)
        {
            DotvvmOutputWindow.WriteLine(message, true);
        }

        public void LogException(Exception exception)
        {
            // The message and the stack trace are written as two separate lines.
            DotvvmOutputWindow.WriteLine(exception.Message, true);
            DotvvmOutputWindow.WriteLine(exception.StackTrace, true);
        }

        public void LogCallStack(string callStack)
        {
            // A null, empty or whitespace-only call stack is skipped, so no blank line reaches the
            // window.
            if (!string.IsNullOrWhiteSpace(callStack))
            {
                DotvvmOutputWindow.WriteLine(callStack, true);
            }
        }
    }
}
