/*
 * Serializable exception that carries only a message and an optional inner exception, so it
 * differs from others only by its type.
 */
using System;

namespace DotVVM.Integration.VisualStudio.Common.Exceptions
{
    [Serializable]
    public class NotSupportedProjectLayoutException : Exception
    {
        public NotSupportedProjectLayoutException()
        {
        }

        public NotSupportedProjectLayoutException(string message)
            : base(message)
        {
        }

        public NotSupportedProjectLayoutException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
