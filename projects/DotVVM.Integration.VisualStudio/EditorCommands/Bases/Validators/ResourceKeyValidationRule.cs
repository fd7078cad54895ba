/*
 * Checks that a string can serve as a resource key. It must be a legal C# identifier according to
 * Roslyn's SyntaxFacts, and it must not be a member name listed in blacklistedIdentifiers.
 */
using System;
using System.Collections.Generic;
using Microsoft.CodeAnalysis.CSharp;
using ViewModelErrorInfo = DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel.ViewModelErrorInfo;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.EditorCommands.Bases.Validators
{
    public class ResourceKeyValidationRule : IValidationRule<string>
    {
        /// <summary>
        /// The comparison uses the default case-sensitive comparer, so "tostring" is not matched by
        /// this set.
        /// </summary>
        private static HashSet<string> blacklistedIdentifiers = new HashSet<string>
        {
            "ToString",
            "GetType",
            "Equals",
            "ReferenceEquals",
            "GetHashCode",
            "ResourceManager",
            "Culture"
        };

        public static readonly ViewModelErrorInfo ErrorInvalidKey = new ViewModelErrorInfo(Guid.NewGuid(), "Not a valid resource key name.");

        public static readonly ViewModelErrorInfo ErrorBlacklistedKey =
            new ViewModelErrorInfo(Guid.NewGuid(), "Resource key already used as an identifier in the generated class.");

        public (bool, ViewModelErrorInfo) Validate(string value)
        {
            // "GetType" fails through the set, and "1key" fails as an identifier. Either way the
            // result is ErrorInvalidKey. "Title" passes both checks.
            if (blacklistedIdentifiers.Contains(value) || !SyntaxFacts.IsValidIdentifier(value))
            {
                return (false, ErrorInvalidKey);
            }

            return (true, default(ViewModelErrorInfo));
        }
    }
}
