/*
 * Backs a modal message dialog with up to two buttons and an optional expandable exception text,
 * each property raising change notification so a bound view updates. Callers set the message and
 * colour, configure each button with SetLeftButton or SetRightButton, and subscribe to
 * LeftButtonClick and RightButtonClick. The view's button actions call LeftButton or RightButton,
 * which forward to those events. When the view attaches, the error toggle is visible only if
 * ExceptionDetail holds text, and ShowErrorDetail then opens and closes the detail panel.
 */
using System;
using System.Windows;
using System.Windows.Media;
using DotVVM.Integration.VisualStudio.Installer.Base;

namespace DotVVM.Integration.VisualStudio.Installer.ViewModels
{
    public class DialogViewModel : ViewModelBase
    {
        private string message;
        private Brush foreground;
        private string leftButtonText;
        private string rightButtonText;
        private Visibility rightButtonVisibility;
        private Visibility leftButtonVisibility;
        private string exceptionDetail;
        private Visibility exceptionDetailVisibility;
        private Visibility showErrorButtonVisibility;

        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                NotifyOfPropertyChange(nameof(Message));
            }
        }

        public Brush Foreground
        {
            get { return foreground; }
            set
            {
                foreground = value;
                NotifyOfPropertyChange(nameof(Foreground));
            }
        }

        public Visibility ShowErrorButtonVisibility
        {
            get { return showErrorButtonVisibility; }
            set
            {
                showErrorButtonVisibility = value;
                NotifyOfPropertyChange(nameof(ShowErrorButtonVisibility));
            }
        }

        public string LeftButtonText
        {
            get { return leftButtonText; }
            set
            {
                leftButtonText = value;
                NotifyOfPropertyChange(nameof(LeftButtonText));
            }
        }

        public string RightButtonText
        {
            get { return rightButtonText; }
            set
            {
                rightButtonText = value;
                NotifyOfPropertyChange(nameof(RightButtonText));
            }
        }

        public Visibility RightButtonVisibility
        {
            get { return rightButtonVisibility; }
            set
            {
                rightButtonVisibility = value;
                NotifyOfPropertyChange(nameof(RightButtonVisibility));
            }
        }

        public Visibility LeftButtonVisibility
        {
            get { return leftButtonVisibility; }
            set
            {
                leftButtonVisibility = value;
                NotifyOfPropertyChange(nameof(LeftButtonVisibility));
            }
        }

        public string ExceptionDetail
        {
            get { return exceptionDetail; }
            set
            {
                exceptionDetail = value;
                NotifyOfPropertyChange(nameof(ExceptionDetail));
            }
        }

        public Visibility ExceptionDetailVisibility
        {
            get { return exceptionDetailVisibility; }
            set
            {
                exceptionDetailVisibility = value;
                NotifyOfPropertyChange(nameof(ExceptionDetailVisibility));
            }
        }

        /// <summary>
        /// Raises LeftButtonClick; with no subscriber the click does nothing.
        /// MainViewModel.ShowDialog subscribes here to complete its task and close the dialog.
        /// </summary>
        public void LeftButton()
        {
            LeftButtonClick?.Invoke();
        }

        public void RightButton()
        {
            RightButtonClick?.Invoke();
        }

        public event Action RightButtonClick;

        public event Action LeftButtonClick;

        /// <summary>
        /// Sets the caption and derives visibility from it. A null or empty caption collapses the
        /// button so it takes no layout space, which ShowInstallationFailedDialog uses for its
        /// right button. Any other text, even whitespace, shows the button.
        /// </summary>
        public void SetLeftButton(string buttonText)
        {
            LeftButtonText = buttonText;
            LeftButtonVisibility = string.IsNullOrEmpty(buttonText)
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        public void SetRightButton(string buttonText)
        {
            RightButtonText = buttonText;
            RightButtonVisibility = string.IsNullOrEmpty(buttonText)
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        /// <summary>
        /// Toggles the exception panel: Visible becomes Collapsed, while both Collapsed and Hidden
        /// become Visible.
        /// </summary>
        public void ShowErrorDetail()
        {
            switch (ExceptionDetailVisibility)
            {
                case Visibility.Visible:
                    ExceptionDetailVisibility = Visibility.Collapsed;
                    break;
                default:
                    ExceptionDetailVisibility = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// The detail panel starts collapsed on every attach. With ExceptionDetail null, empty or
        /// whitespace, the toggle button is set to Hidden, which in WPF keeps its layout space, and
        /// the method returns before base.OnViewAttached.
        /// </summary>
        protected override void OnViewAttached()
        {
            ExceptionDetailVisibility = Visibility.Collapsed;
            if (string.IsNullOrWhiteSpace(ExceptionDetail))
            {
                ShowErrorButtonVisibility = Visibility.Hidden;
                return;
            }

            // Reached only when there is detail text, so the user can open it through
            // ShowErrorDetail.
            ShowErrorButtonVisibility = Visibility.Visible;

            base.OnViewAttached();
        }
    }
}
