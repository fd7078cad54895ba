/*
 * Reports messages at three levels (error, warning and info), each with a header and a message.
 */
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment
{
    public interface IReportingService
    {
        void ReportError(string header, string message);
        void ReportWarning(string header, string message);
        void ReportInfo(string header, string message);
    }
}
