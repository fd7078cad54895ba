/*
 * Rejects null, empty or whitespace-only strings with "Cannot be empty." A passing result carries
 * a null message.
 */
using System;

namespace DotVVM.Integration.VisualStudio.EditorCommands.Bases.Validators
{
    public class EmptyValidationRule : IValidationRule<string>
    {
        public Tuple<bool, string> Validate(string value)
        {
            if (string.IsNullOrWhiteSpace(value?.ToString()))
                return new Tuple<bool, string>(false, "Cannot be empty.");

            return new Tuple<bool, string>(true, null);
        }
    }
}
