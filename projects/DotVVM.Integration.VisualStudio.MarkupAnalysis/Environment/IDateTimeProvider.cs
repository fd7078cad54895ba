/*
 * Puts the current UTC time behind an interface so that a different clock can be supplied.
 */
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment
{
    public interface IDateTimeProvider
    {
        DateTime UtcNow { get; }
    }
}
