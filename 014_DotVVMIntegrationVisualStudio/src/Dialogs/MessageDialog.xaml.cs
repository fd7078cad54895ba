/*
 * Shows a simple WPF message window whose text, checkbox and two buttons are set through
 * properties that write straight to the named XAML elements. The static helpers build a dialog,
 * pick an owner, and show it modally or not. The owner is the given window, or else the WPF Window
 * behind the process's main window handle, or none if that handle has no WPF root Window. The new
 * Show and ShowDialog record the chosen mode in IsModal, and the button handlers read it, because
 * DialogResult can only be set on a window shown with ShowDialog. Checkbox changes are reported
 * through DoNotAskCheckboxChanged.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;

namespace DotVVM.Integration.VisualStudio.Dialogs
{
    /// <summary>
    /// Interaction logic for MessageDialog.xaml
    /// </summary>
    public partial class MessageDialog : Window
    {
        public MessageDialog()
        {
            InitializeComponent();
        }

        public string Message
        {
            get { return this.MessageTextblock.Text; }
            set { this.MessageTextblock.Text = value; }
        }

        public bool ShowCheckbox
        {
            get { return this.DoNotAskCheckBox.Visibility == Visibility.Visible; }
            // Hidden keeps the checkbox's layout space, unlike the Collapsed used for the buttons
            // below, so the layout does not shift when it is toggled.
            set { this.DoNotAskCheckBox.Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }

        public bool CloseButtonVisible
        {
            get { return this.CloseButton.Visibility == Visibility.Visible; }
            set { this.CloseButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool OkButtonVisible
        {
            get { return this.OkButton.Visibility == Visibility.Visible; }
            set { this.OkButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Returns the window's DialogResult: true from OK, false from the cancel handler, or null
        /// if the window was closed another way.
        /// </summary>
        internal static bool? ShowDialog(string message, bool showOkButton = true, bool showCloseButton = false, string okButtonText = "OK", string closeButtonText = "Close", Window owner = null)
        {
            var dialog = new MessageDialog
            {
                Message = message,
                CloseButtonVisible = showCloseButton,
                OkButtonVisible = showOkButton,
                OkButton = { Content = okButtonText },
                CloseButton = { Content = closeButtonText },
            };
            // If the main window handle has no HwndSource, or its root visual is not a Window,
            // Owner ends up null and the dialog is unowned.
            if (owner is null)
            {
                var handle = Process.GetCurrentProcess().MainWindowHandle;
                dialog.Owner = HwndSource.FromHwnd(handle)?.RootVisual as Window;
            }
            else
            {
                dialog.Owner = owner;
            }
            // This calls the MessageDialog ShowDialog, not the base one, so IsModal is set to true
            // first.
            return dialog.ShowDialog();
        }

        internal static void Show(string message, bool showOkButton = true, bool showCloseButton = false, string okButtonText = "OK", string closeButtonText = "Close", Window owner = null)
        {
            var dialog = new MessageDialog
            {
                Message = message,
                CloseButtonVisible = showCloseButton,
                OkButtonVisible = showOkButton,
                OkButton = { Content = okButtonText },
                CloseButton = { Content = closeButtonText },
            };
            if (owner is null)
            {
                var handle = global::System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                dialog.Owner = global::System.Windows.Interop.HwndSource.FromHwnd(handle)?.RootVisual as global::System.Windows.Window;
            }
            else
            {
                dialog.Owner = owner;
            }
            // Returns at once; IsModal is false, so the buttons close the window instead of
            // setting DialogResult.
            dialog.Show();
        }

        internal static bool? ShowDialog(string message, string caption)
        {
            var messageDialog = new MessageDialog
            {
                Message = message,
                Title = caption
            };

            var handle = global::System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
            messageDialog.Owner = global::System.Windows.Interop.HwndSource.FromHwnd(handle)?.RootVisual as global::System.Windows.Window;

            return messageDialog.ShowDialog();
        }

        internal static bool? ShowDialog(Action<MessageDialog> setupDialogAction)
        {
            var messageDialog = new MessageDialog();

            var handle = global::System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
            // Owner is set before the callback runs, so the callback can replace it, for example
            // through SetOwner.
            messageDialog.Owner = global::System.Windows.Interop.HwndSource.FromHwnd(handle)?.RootVisual as global::System.Windows.Window;

            setupDialogAction(messageDialog);

            return messageDialog.ShowDialog();
        }

        /// <summary>
        /// With no argument, this dialog gets the main window as owner; with an argument, the given
        /// window becomes its owner instead.
        /// </summary>
        internal void SetOwner(Window owner = null)
        {
            var useOwner = this;
            var handle = Process.GetCurrentProcess().MainWindowHandle;
            // The as-cast binds tighter than ??, so a given owner is used as it is, and only a
            // missing one triggers the main-window lookup.
            useOwner.Owner = owner ?? HwndSource.FromHwnd(handle)?.RootVisual as Window;
        }


        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            // WPF throws InvalidOperationException when DialogResult is set on a window not shown
            // modally, so a non-modal dialog is only closed; on a modal one, setting DialogResult
            // also closes it.
            if (this.IsModal)
            {
                DialogResult = true;
            }
            else
            {
                this.Close();
            }
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (this.IsModal)
            {
                DialogResult = false;
            }
            else
            {
                this.Close();
            }
        }

        public event Action<bool> DoNotAskCheckboxChanged;

        private void DoNotAskCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            // An indeterminate (null) check state is reported as false.
            DoNotAskCheckboxChanged?.Invoke(DoNotAskCheckBox.IsChecked ?? false);
        }

        /// <summary>
        /// These hide rather than override Window's methods, so they run only when called through a
        /// MessageDialog reference; a call through a Window variable leaves IsModal unchanged.
        /// </summary>
        public new bool? ShowDialog()
        {
            IsModal = true;
            return base.ShowDialog();
        }

        public new void Show()
        {
            IsModal = false;
            base.Show();
        }

        public bool IsModal { get; set; }
    }
}
