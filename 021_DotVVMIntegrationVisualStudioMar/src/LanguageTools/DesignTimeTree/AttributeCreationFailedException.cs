/*
 * Exception whose message gives the full name of the attribute type that could not be
 * instantiated, followed by the given reason.
 */
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class AttributeCreationFailedException : Exception
    {
        public AttributeCreationFailedException(Type desiredType, string reason)
            : base($"Could not create attribute instance of desired type: {desiredType.FullName}, {reason}")
        {
        }
    }
}
