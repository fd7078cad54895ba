/*
 * Exception type with the three usual constructors (none, message, and message plus inner
 * exception), each passed straight to Exception. It adds no members or data of its own.
 */
using System;

namespace DotVVM.Integration.VisualStudio.Common.Exceptions
{
    [Serializable]
    public class NotImplementedDotvvmFunctionException : Exception
    {
        public NotImplementedDotvvmFunctionException()
        {
        }

        public NotImplementedDotvvmFunctionException(string message)
            : base(message)
        {
        }

        public NotImplementedDotvvmFunctionException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
