/*
 * Exception for a failed control registration, carrying the caller's message unchanged.
 */
using System;

namespace DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl.Exceptions
{
    public class ControlRegistrationFailedException : Exception
    {
        public ControlRegistrationFailedException(string message) : base(message)
        {
        }
    }
}
