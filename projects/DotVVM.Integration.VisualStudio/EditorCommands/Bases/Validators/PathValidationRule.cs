using DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel;
using System;
using System.Linq;
using DotVVM.Integration.VisualStudio.VSShared.EditorCommands.Bases.Validators;

namespace DotVVM.Integration.VisualStudio.EditorCommands.Bases.Validators
{
    /// <summary>
    /// Represents a validation rule for a string to be a directory or file path.
    /// </summary>
    public class PathValidationRule : IValidationRule<string>
    {
        /// <summary>
        /// Gets the error that occurs when the value is a malformed path.
        /// </summary>
        public static readonly ViewModelErrorInfo ErrorMalformedPath = new ViewModelErrorInfo(Guid.NewGuid(), "Path is not well formed.");

        /// <summary>
        /// Gets the error that occurs when the value contains directory names consisting only of dots.
        /// </summary>
        public static readonly ViewModelErrorInfo ErrorUsesDots = new ViewModelErrorInfo(Guid.NewGuid(), "Path cannot contain dot directory names.");

        /// <summary>
        /// Gets the error that occurs when the value contains reserved directory or file names.
        /// </summary>
        public static readonly ViewModelErrorInfo ErrorUsesReserverd = new ViewModelErrorInfo(Guid.NewGuid(), "Path cannot contain reserved directory or file names.");

        /// <summary>
        /// Validates the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        ///   <c>true</c> if the value is valid; otherwise, <c>false</c>.
        /// </returns>
        public (bool IsValid, ViewModelErrorInfo ErrorMsg) Validate(string value)
        {
            // Backslashes become forward slashes so both separators split the same way: "a\b/c"
            // gives "a", "b", "c". Empty segments from leading or doubled separators are kept and
            // checked like any other segment.
            string[] split = (value ?? "").Replace('\\', '/').Split('/');

            // The checks stop at the first hit, so a path that breaks several rules reports only
            // one error: dot names first, then reserved names, then forbidden characters.
            if (split.Any(NameValidatorHelper.IsDotName))
            {
                return (false, ErrorUsesDots);
            }
            else if (split.Any(NameValidatorHelper.IsForbiddenName))
            {
                return (false, ErrorUsesReserverd);
            }
            else if (split.Any(NameValidatorHelper.ContainsForbiddenChars))
            {
                return (false, ErrorMalformedPath);
            }

            // A valid result carries the type's default in place of an error.
            return (true, default(ViewModelErrorInfo));
        }
    }
}
