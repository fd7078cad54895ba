/*
 * Bindable state behind BusyOverlay. Each setter stores the value and then raises PropertyChanged
 * through the base class, which calls Invoke on the application dispatcher.
 */
using DotVVM.Integration.VisualStudio.Installer.Base;

namespace DotVVM.Integration.VisualStudio.Installer.Controls
{
    public class BusyOverlayViewModel : ViewModelBase
    {
        private double progress;
        private string busyText;
        private bool isBusy;

        public double Progress
        {
            get{return progress;}
            set
            {
                progress = value;
                // Raised on every set, including repeats of the same value.
                NotifyOfPropertyChange("Progress");
            }
        }
        public string BusyText {
            get { return busyText; }
            set {
                busyText = value;
                NotifyOfPropertyChange("BusyText");
            }
        }
        public bool IsBusy {
            get { return isBusy; }
            set
            {
                isBusy = value;
                NotifyOfPropertyChange("IsBusy");
            }
        }
    }
}
