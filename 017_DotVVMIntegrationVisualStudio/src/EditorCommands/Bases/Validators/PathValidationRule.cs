/*
 * Checks a path string by turning backslashes into forward slashes, splitting it into segments and
 * testing each segment with NameValidatorHelper. The checks run in a fixed order and the first
 * failing check decides the error returned.
 */
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel;
using DotVVM.Integration.VisualStudio.VSShared.EditorCommands.Bases.Validators;
using System;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.EditorCommands.Bases.Validators
{
    public class PathValidationRule : IValidationRule<string>
    {
        public static readonly ViewModelErrorInfo ErrorMalformedPath = new ViewModelErrorInfo(Guid.NewGuid(), "Path is not well formed.");
        public static readonly ViewModelErrorInfo ErrorUsesDots = new ViewModelErrorInfo(Guid.NewGuid(), "Path cannot contain dot directory names.");
        public static readonly ViewModelErrorInfo ErrorUsesReserverd = new ViewModelErrorInfo(Guid.NewGuid(), "Path cannot contain reserved directory or file names.");

        public (bool, ViewModelErrorInfo) Validate(string value)
        {
            // A null value becomes an empty string, which splits into one empty segment; for
            // example "a\b/c" becomes the segments a, b and c.
            var parts = (value?.ToString() ?? "").Replace('\\', '/').Split('/');
            // Dot names are checked first, then reserved names, then forbidden characters, so a
            // segment failing several checks reports only the earliest error.
            if (parts.Any(NameValidatorHelper.IsDotName))
            {
                return (false, ErrorUsesDots);
            } else if (parts.Any(NameValidatorHelper.IsForbiddenName))
            {
                return (false, ErrorUsesReserverd);
            } else if (parts.Any(NameValidatorHelper.ContainsForbiddenChars))
            {
                return (false, ErrorMalformedPath);
            } else
            {
                return (true, default);
            }
        }
    }
}
