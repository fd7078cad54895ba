/*
 * Exposes DateTime.UtcNow through the IDateTimeProvider interface as a MEF export.
 */
using System;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    [Export(typeof(IDateTimeProvider))]
    public class DateTimeProvider : IDateTimeProvider
    {
        public DateTimeProvider() { }

        public DateTime UtcNow => DateTime.UtcNow;
    }
}
