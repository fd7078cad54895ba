/*
 * Three exception types for the extract-control feature, each carrying only a message, so callers
 * can catch registration, view model creation and selection failures separately.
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

    public class ViewModelCreationFailedException : Exception
    {
        public ViewModelCreationFailedException(string message) : base(message)
        {
        }
    }

    public class SelectionInvalidException : Exception
    {
        public SelectionInvalidException(string message) : base(message)
        {
        }
    }
}
