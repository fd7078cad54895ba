/*
 * Shows reports as modal Windows message boxes with a single OK button. The three methods differ
 * only in the icon, and each call blocks until the user closes the box.
 */
using System.Windows;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{

    [Export(typeof(IReportingService))]
    public class MessageBoxReportingService : IReportingService
    {
        public void ReportError(string header, string message)
        {
            // MessageBox.Show takes the text first and the caption second, so header becomes the
            // window title.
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
    }
}
