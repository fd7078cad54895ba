/*
 * Declares an empty sealed attribute with no members or usage limits.
 */
using System;

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}
