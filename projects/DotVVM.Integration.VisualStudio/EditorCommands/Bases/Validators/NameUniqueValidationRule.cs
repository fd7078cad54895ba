/*
 * Rejects a name that occurs more than once in Data, the full list of names it is checked against.
 * Data must be set before Validate runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ViewModelErrorInfo = DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel.ViewModelErrorInfo;

namespace DotVVM.Integration.VisualStudio.EditorCommands.Bases.Validators
{
    public class NameUniqueValidationRule : IValidationRule<string, IEnumerable<string>>, IValidationRule<string>
    {
        public IEnumerable<string> Data { get; set; }

        public static readonly ViewModelErrorInfo ErrorNameNotUnique = new ViewModelErrorInfo(Guid.NewGuid(), "Each property must have an unique name.");

        public (bool, ViewModelErrorInfo) Validate(string value)
        {
            // The names are grouped and the size of the group matching value is counted. For
            // example, with Data ["a","b","a"], "a" gives 2 and fails, and "c" has no group, so
            // its count is 0 and it passes.
            if ((Data.GroupBy(n => n).SingleOrDefault(g => g.Key == value)?.Count() ?? 0) > 1)
            {
                return (false, ErrorNameNotUnique);
            }

            return (true, default(ViewModelErrorInfo));
        }
    }
}
