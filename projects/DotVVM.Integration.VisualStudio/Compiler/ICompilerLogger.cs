using System;
using Microsoft.CodeAnalysis.Diagnostics;

namespace DotVVM.Integration.VisualStudio.Compiler
{
    /// <summary>
    /// Logging contract for compiler work; exceptions get their own entry instead of a message
    /// string.
    /// </summary>
    public interface ICompilerLogger
    {
        void LogInfo(string message);

        void LogDebug(string message);

        void LogError(string message);

        void LogException(Exception exception);

        /// <summary>
        /// The call stack a compiler run printed.
        /// </summary>
        void LogCallStack(string callStack);
    }
}
