/*
 * Declares a serializable exception that carries no data of its own. Each constructor forwards to
 * the matching Exception constructor.
 */
using System;
using System.Runtime.Serialization;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating
{
    [Serializable]
    public class MemberWithSameIdentifierAlreadyExistsException : Exception
    {
        public MemberWithSameIdentifierAlreadyExistsException() { }
        public MemberWithSameIdentifierAlreadyExistsException(string message) : base(message) { }
        public MemberWithSameIdentifierAlreadyExistsException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// This constructor runs during deserialization and passes the serialization data to the
        /// base constructor, so the base class restores its own state.
        /// </summary>
        protected MemberWithSameIdentifierAlreadyExistsException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) { }
    }
}
