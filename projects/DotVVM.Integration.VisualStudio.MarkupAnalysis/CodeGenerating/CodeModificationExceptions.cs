/*
 * Exceptions raised while changing C# code: one for a member whose identifier is already taken,
 * with the usual exception constructors and serialization support, and one for expected syntax
 * that is missing.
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

        protected MemberWithSameIdentifierAlreadyExistsException(
          SerializationInfo info,
          StreamingContext context) : base(info, context)
        { }
    }

    public class SyntaxNotFoundException : Exception
    {
        /// <summary>
        /// Example: "Class declaration" gives the message "Class declaration was not found in the
        /// C# code."
        /// </summary>
        public SyntaxNotFoundException(string expectedSyntaxDescription)
            : base($"{expectedSyntaxDescription} was not found in the C# code.") { }
    }
}
