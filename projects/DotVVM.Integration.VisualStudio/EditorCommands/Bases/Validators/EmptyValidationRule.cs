using DotVVM.Framework.Configuration;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel;
using System;

namespace DotVVM.Integration.VisualStudio.EditorCommands.Bases.Validators
{
    /// <summary>
    /// Represents a rule to ensure the string's value isn't empty or whitespace only.
    /// </summary>
    public class EmptyValidationRule : IValidationRule<string>
    {
        /// <summary>
        /// Gets the error that occurs when the value is empty.
        /// </summary>
        public static readonly ViewModelErrorInfo ErrorEmpty = new ViewModelErrorInfo(Guid.NewGuid(), "Cannot be empty.");

        /// <summary>
        /// Validates the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        ///   <c>true</c> if the value is valid; otherwise, <c>false</c>.
        /// </returns>
        public (bool IsValid, ViewModelErrorInfo ErrorMsg) Validate(string value)
        {
            // Whitespace-only input counts as empty, so "   " fails with ErrorEmpty just as ""
            // does. Any other non-blank text passes this rule.
            if (string.IsNullOrWhiteSpace(value))
            {
                return (false, ErrorEmpty);
            }

            return (true, default(ViewModelErrorInfo));
        }
    }
}
