/*
 * Bit flags selecting the parts of a symbol description, combinable with bitwise OR.
 */
using System;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.QuickInfo
{
    [Flags]
    internal enum SymbolDescriptionGroups
    {
        None = 0,
        MainDescription = 1 << 0,
        AwaitableUsageText = 1 << 1,
        Documentation = 1 << 2,
        TypeParameterMap = 1 << 3,
        AnonymousTypes = 1 << 4,
        Exceptions = 1 << 5,
        /// <summary>
        /// Sums all six single-bit values: 1 + 2 + 4 + 8 + 16 + 32 = 63.
        /// </summary>
        All = MainDescription | AwaitableUsageText | TypeParameterMap | AnonymousTypes | Exceptions | Documentation,
    }
}
