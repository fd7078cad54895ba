/*
 * Checks a proposed file name and returns either success or one of two error descriptors.
 * FileNameValidationRule first tests for reserved device names, then for forbidden characters and
 * names made only of dots, using the static NameValidatorHelper. The reserved list is CON, AUX and
 * PRN plus COM1 to COM9 and LPT1 to LPT9, compared case-insensitively against the whole name. A
 * valid name returns true with a default error value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.Validators;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel;

namespace DotVVM.Integration.VisualStudio.VSShared.EditorCommands.Bases.Validators
{
    class FileNameValidationRule: IValidationRule<string>
    {
        /// <summary>
        /// Each error gets a new Guid when the type is initialized, so its id is stable within one
        /// process but differs between runs.
        /// </summary>
        public static readonly ViewModelErrorInfo ErrorInvalidName = new ViewModelErrorInfo(
            Guid.NewGuid(),
            "Not a valid file name"
        );

        public static readonly ViewModelErrorInfo ErrorReservedName = new ViewModelErrorInfo(
            Guid.NewGuid(),
            "File name cannot be reserved name"
        );

        public (bool, ViewModelErrorInfo) Validate(string value)
        {
            // A null value is checked as an empty name.
            var fileName = value ?? "";
            
            if (NameValidatorHelper.IsForbiddenName(fileName))
            {
                return (false, ErrorReservedName);
            }
            
            // For example, "a?b" fails on the '?', and ".." fails as a dot name, while ".a" passes
            // both tests.
            if (NameValidatorHelper.ContainsForbiddenChars(fileName) || NameValidatorHelper.IsDotName(fileName))
            {
                return (false, ErrorInvalidName);
            }

            return (true, default);
        }

    }

    public static class NameValidatorHelper
    {
        private static string[] SimpleForbiddenNames = new string[]
        {
                "CON", "AUX", "PRN"
        };

        private static string[] ComForbiddenNames = Enumerable
            .Range(1, 9)
            .Select(i => "COM" + i)
            .ToArray();


        private static string[] LptForbiddenNames = Enumerable
            .Range(1, 9)
            .Select(i => "LPT" + i)
            .ToArray();

        /// <summary>
        /// Rebuilt on every access by concatenating the three arrays, which gives 21 names in
        /// total.
        /// </summary>
        public static IEnumerable<string> ForbiddenNames => SimpleForbiddenNames.Concat(ComForbiddenNames).Concat(LptForbiddenNames);

        public static readonly char[] ForbiddenChars = new char[]
        {
            '?', ':', '&', '*', '"', '<', '>', '|', '#', '%', '/', '\\'
        };

        /// <summary>
        /// An empty string is not a dot name, and neither is "a." because every character must be a
        /// dot.
        /// </summary>
        public static bool IsDotName(string identifier)
        {
            if (identifier.Length > 0)
            {
                return identifier.All(c => c == '.');
            }
            else
            {
                return false;
            }
        }

        public static bool IsForbiddenName(string identifier)
        {
            // Only the whole name is compared, so "CON.txt" or "CONSOLE" passes this check.
            return ForbiddenNames.Any(name => string.Equals(identifier, name, StringComparison.InvariantCultureIgnoreCase));
        }
        
        public static bool ContainsForbiddenChars(string identifier)
        {
            // Intersects the forbidden set with the characters of the name; any shared character
            // means failure.
            return ForbiddenChars.Intersect(identifier).Any();
        }
    }
}
