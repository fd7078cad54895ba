/*
 * Exception type for code generation when a member's identifier is already in use, offering the
 * standard set of constructors.
 */
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating
{
    [Serializable]
    public class MemberWithSameIdentifierAlreadyExistsException : Exception
    {
        public MemberWithSameIdentifierAlreadyExistsException() { }

        public MemberWithSameIdentifierAlreadyExistsException(string message) : base(message)
        {

        }

        public MemberWithSameIdentifierAlreadyExistsException(string message, Exception inner) : base(message, inner)
        {

        }

        /// <summary>
        /// Rebuilds the exception from serialized data, which goes with the Serializable attribute
        /// so binary serialization can restore it.
        /// </summary>
        protected MemberWithSameIdentifierAlreadyExistsException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {

        }
    }
}
