/*
 * Exception for an invalid selection, carrying the caller's message unchanged.
 */
using System;

namespace DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl.Exceptions
{
    public class SelectionInvalidException : Exception
    {
        public SelectionInvalidException(string message)
            : base(message)
        {

        }
    }
}
