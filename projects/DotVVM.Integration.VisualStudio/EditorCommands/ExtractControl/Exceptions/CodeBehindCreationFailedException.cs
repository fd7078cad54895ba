/*
 * Exception for a failed code-behind creation; its message is a fixed prefix followed by the given
 * detail.
 */
using System;

namespace DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl.Exceptions
{
    public class CodeBehindCreationFailedException : Exception
    {
        public CodeBehindCreationFailedException(string message)
            : base("We could not create code behind for the control: " + message)
        {
        }
    }
}
