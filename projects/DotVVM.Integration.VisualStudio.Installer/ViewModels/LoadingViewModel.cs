/*
 * Holds the progress value and caption shown on the loading step, raising change notification on
 * each set. MainViewModel sets the caption to the loading text at start and later writes both
 * values from each executor's ProgressChanged event.
 */
using DotVVM.Integration.VisualStudio.Installer.Base;

namespace DotVVM.Integration.VisualStudio.Installer.ViewModels
{
    public class LoadingViewModel : ViewModelBase
    {
        private double progress;
        private string progressText;

        public double Progress
        {
            get { return progress; }
            set
            {
                progress = value;
                NotifyOfPropertyChange(nameof(Progress));
            }
        }

        public string ProgressText
        {
            get { return progressText; }
            set
            {
                progressText = value;
                NotifyOfPropertyChange(nameof(ProgressText));
            }
        }
    }
}
