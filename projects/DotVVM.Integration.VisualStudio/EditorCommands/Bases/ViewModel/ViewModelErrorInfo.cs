/*
 * Immutable pair of an Id and a message. The Id identifies a kind of validation error so it can be
 * replaced or removed.
 */
using System;

namespace DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel
{
    public struct ViewModelErrorInfo
    {
        public Guid Id { get; }

        public string Message { get; }

        public ViewModelErrorInfo(Guid id, string message)
        {
            Id = id;
            Message = message;
        }
    }
}
