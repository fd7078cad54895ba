/*
 * Serializable exception that adds nothing beyond the usual message and inner-exception
 * constructors, so catching it relies only on its type.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization;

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

        /// <summary>
        /// Lets runtime serialization rebuild the exception from SerializationInfo and
        /// StreamingContext.
        /// </summary>
        protected ReimplementExceptionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
