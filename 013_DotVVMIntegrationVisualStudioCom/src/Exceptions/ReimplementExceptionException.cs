/*
 * Exception type with the three usual constructors (none, message, and message plus inner
 * exception), passed straight to Exception. It adds no members of its own.
 */
using System;

namespace DotVVM.Integration.VisualStudio.Common.Exceptions
{
    [Serializable]
    public class ReimplementExceptionException : Exception
    {
        public ReimplementExceptionException()
        {
        }

        public ReimplementExceptionException(string message)
            : base(message)
        {
        }

        public ReimplementExceptionException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
