using System;

namespace DotVVM.Integration.VisualStudio.EditorCommands.Bases.Validators
{
    /// <summary>
    /// A single check on a T value, returning validity and message together.
    /// </summary>
    public interface IValidationRule<T>
    {
        /// <summary>
        /// Item 1 - is value falid
        /// Item 2 - error in case of unvalid value, otherwise - null
        /// </summary>
        Tuple<bool, string> Validate(T value);
    }
}
