/*
 * Reports errors, warnings and information to the user as modal WPF message boxes with a single OK
 * button and an icon that matches the severity. Each call blocks until the user closes the box.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using System.ComponentModel.Composition;
using System.Windows;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    [Export(typeof(IReportingService))]
    public class MessageBoxReportingService : IReportingService
    {
        public void ReportError(string header, string message)
        {
            // MessageBox.Show takes the text first and the caption second, so the header becomes
            // the window title.
            MessageBox.Show(message, header, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void ReportWarning(string header, string message)
        {
            MessageBox.Show(message, header, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        public void ReportInfo(string header, string message)
        {
            MessageBox.Show(message, header, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
    }
}
