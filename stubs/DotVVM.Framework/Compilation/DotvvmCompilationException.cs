// Stand-in for DotVVM.Framework, written from this project's calls only.
using System;
using System.Runtime.Serialization;

namespace DotVVM.Framework.Compilation
{
    /// <summary>
    /// An error in a markup file, with its position when known. The package reads it back from the compiler's JSON
    /// output through its serialization constructor (Message, FileName, LineNumber, ColumnNumber).
    /// </summary>
    [Serializable]
    public class DotvvmCompilationException : Exception
    {
        public int? LineNumber { get; set; }
        public int? ColumnNumber { get; set; }
        public string FileName { get; set; }

        public DotvvmCompilationException(string message, Exception innerException = null) : base(message, innerException)
        {
        }

        protected DotvvmCompilationException(SerializationInfo info, StreamingContext context) : base(Read(info, "Message")?.ToString())
        {
            FileName = Read(info, nameof(FileName))?.ToString();
            LineNumber = Read(info, nameof(LineNumber)) is IConvertible line ? line.ToInt32(null) : (int?)null;
            ColumnNumber = Read(info, nameof(ColumnNumber)) is IConvertible column ? column.ToInt32(null) : (int?)null;
        }

        private static object Read(SerializationInfo info, string name)
        {
            foreach (var entry in info)
            {
                if (entry.Name == name)
                    return entry.Value;
            }
            return null;
        }
    }
}
