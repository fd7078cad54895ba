/*
 * Exception for a failed view model creation, carrying the caller's message unchanged.
 */
using System;

namespace DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl.Exceptions
{
    public class ViewModelCreationFailedException : Exception
    {
        public ViewModelCreationFailedException(string message) : base(message)
        {
        }
    }
}
