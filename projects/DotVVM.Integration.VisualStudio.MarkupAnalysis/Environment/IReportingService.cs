/*
 * Reports errors, warnings and info as a header plus a message. Only ReportQuestion returns an
 * answer, as a MessageBoxResult.
 */
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment
{
    public interface IReportingService
    {
        void ReportError(string header, string message);
        void ReportWarning(string header, string message);
        void ReportInfo(string header, string message);
        MessageBoxResult ReportQuestion(string header, string message);
    }
}
