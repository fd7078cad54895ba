/*
 * Exposes the system UTC clock through IDateTimeProvider, so consumers read time from an
 * injectable source.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using System;
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    [Export(typeof(IDateTimeProvider))]
    public class DateTimeProvider : IDateTimeProvider
    {
        public DateTime UtcNow => DateTime.UtcNow;
    }
}
