// Stand-in for DotVVM.Framework, written from this project's calls only.
using System;

namespace DotVVM.Framework.Compilation
{
    /// <summary>An error in a markup file, with its position when known.</summary>
    public class DotvvmCompilationException : Exception
    {
        public int? LineNumber { get; set; }
        public int? ColumnNumber { get; set; }
        public string FileName { get; set; }

        public DotvvmCompilationException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
