/*
 * Rejects a string that contains any character from Path.GetInvalidPathChars. Backslashes become
 * forward slashes first, and null is checked as an empty string, so it passes.
 */
using System;
using System.IO;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.EditorCommands.Bases.Validators
{
    public class PathValidationRule : IValidationRule<string>
    {
        public Tuple<bool, string> Validate(string value)
        {
            value = (value?.ToString() ?? "").Replace('\\', '/');

            if (Path.GetInvalidPathChars().Intersect(value).Any())
                return new Tuple<bool, string>(false, "Path is not well formed.");

            return new Tuple<bool, string>(true, null);
        }
    }
}
