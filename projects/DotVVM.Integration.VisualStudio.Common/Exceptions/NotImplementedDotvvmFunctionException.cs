/*
 * Serializable exception that adds no data beyond a message and an optional inner exception, so
 * callers can tell it apart only by its type.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization;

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

        /// <summary>
        /// This protected serialization constructor lets the runtime rebuild the exception from
        /// SerializationInfo.
        /// </summary>
        protected NotImplementedDotvvmFunctionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
