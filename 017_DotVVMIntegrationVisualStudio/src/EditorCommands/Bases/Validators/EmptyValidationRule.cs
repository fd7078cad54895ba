/*
 * Rejects null, empty or whitespace-only strings, returning the shared ErrorEmpty object on
 * failure and a success flag with a default error otherwise.
 */
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel;
using System;

namespace DotVVM.Integration.VisualStudio.EditorCommands.Bases.Validators
{
    public class EmptyValidationRule : IValidationRule<string>
    {
        /// <summary>
        /// Created once with a fresh Guid, so every failed validation returns this same instance
        /// and callers can compare against it.
        /// </summary>
        public static readonly ViewModelErrorInfo ErrorEmpty = new ViewModelErrorInfo(Guid.NewGuid(), "Cannot be empty.");

        public (bool, ViewModelErrorInfo) Validate(string value)
        {
            if (string.IsNullOrWhiteSpace(value?.ToString()))
            {
                return (false, ErrorEmpty);
            } else
            {
                return (true, default);
            }
        }
    }
}
