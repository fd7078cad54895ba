/*
 * Implements the reporting service with modal WPF message boxes, one icon per severity; each call
 * blocks the calling thread until the user closes the box.
 */
using System.ComponentModel.Composition;
using System.Windows;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using MessageBoxResult = DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment.MessageBoxResult;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    [Export(typeof(IReportingService))]
    public class MessageBoxReportingService : IReportingService
    {
        public void ReportError(string header, string message)
        {
            MessageBox.Show(message, header, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void ReportWarning(string header, string message)
        {
            MessageBox.Show(message, header, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        public void ReportInfo(string header, string message)
        {
            MessageBox.Show(message, header, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public MessageBoxResult ReportQuestion(string header, string message)
        {
            // The WPF result is cast by numeric value to the environment's MessageBoxResult, so
            // the two enums must agree on the values for Yes and No.
            return (MessageBoxResult)MessageBox.Show(message, header, MessageBoxButton.YesNo, MessageBoxImage.Question);
        }
    }
}
