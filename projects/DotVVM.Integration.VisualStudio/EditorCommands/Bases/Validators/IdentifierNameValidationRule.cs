/*
 * Checks whether a string is a valid C# identifier and returns a success flag together with a
 * shared error value.
 */
using System;
using Microsoft.CSharp;
using ViewModelErrorInfo = DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel.ViewModelErrorInfo;

namespace DotVVM.Integration.VisualStudio.EditorCommands.Bases.Validators
{
    public class IdentifierNameValidationRule : IValidationRule<string>
    {
        public static readonly ViewModelErrorInfo ErrorInvalidIdentifier = new ViewModelErrorInfo(Guid.NewGuid(), "Not a valid identifier");

        public (bool, ViewModelErrorInfo) Validate(string value)
        {
            // Null becomes an empty string, so it is reported invalid instead of being passed to
            // the provider.
            string name = value ?? "";

            // Keywords such as "class" are rejected as well as malformed names.
            if (!new CSharpCodeProvider().IsValidIdentifier(name))
            {
                return (false, ErrorInvalidIdentifier);
            }

            return (true, default(ViewModelErrorInfo));
        }
    }
}
