/*
 * Accepts a string only when CSharpCodeProvider judges it a valid C# identifier. Null is checked
 * as an empty string, and a new provider is created on each call.
 */
using System;
using Microsoft.CSharp;

namespace DotVVM.Integration.VisualStudio.EditorCommands.Bases.Validators
{
    public class IdentifierNameValidationRule : IValidationRule<string>
    {
        public Tuple<bool, string> Validate(string value)
        {
            var className = (value ?? string.Empty).ToString();
            if (!new CSharpCodeProvider().IsValidIdentifier(className))
                return new Tuple<bool, string>(false, "Not a valid identifier");

            return new Tuple<bool, string>(true, null);
        }
    }
}
