/*
 * A WPF window that shows a message with optional OK and Close buttons and a "do not ask"
 * checkbox. The static helpers build and configure an instance, give it an owner and show it
 * either modally or modelessly. If no owner is passed, they use the root WPF window behind the
 * current process's main window handle. The hidden ShowDialog and Show wrappers record the mode in
 * IsModal, and the button handlers read it to choose between setting DialogResult and calling
 * Close. Checkbox changes are passed on through DoNotAskCheckboxChanged.
 */
using System;
using System.Diagnostics;
using System.Windows;
using Window = System.Windows.Window;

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
            get { return MessageTextblock.Text; }
            set { MessageTextblock.Text = value; }
        }


        public bool ShowCheckbox
        {
            get { return DoNotAskCheckBox.Visibility == Visibility.Visible; }
            // Hidden, unlike the Collapsed used for the buttons, keeps the checkbox's layout space
            // reserved when it is not shown.
            set { DoNotAskCheckBox.Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }

        public bool CloseButtonVisible
        {
            get { return CloseButton.Visibility == Visibility.Visible; }
            set { CloseButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool OkButtonVisible
        {
            get { return OkButton.Visibility == Visibility.Visible; }
            set { OkButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Returns true after OK, false after Close, and null if the window is closed another way,
        /// such as the title bar.
        /// </summary>
        internal static bool? ShowDialog(string message, bool showOkButton = true, bool showCloseButton = false, string okButtonText = "OK", string closeButtonText = "Close", Window owner = null)
        {
            var dialog = new MessageDialog();
            dialog.Message                     = message;
            dialog.CloseButtonVisible          = showCloseButton;
            dialog.OkButtonVisible             = showOkButton;
            dialog.OkButton.Content            = okButtonText;
            dialog.CloseButton.Content         = closeButtonText;
            if (owner is null)
            {
                var dteProcess = Process.GetCurrentProcess();
                var dteWindowHandle = dteProcess.MainWindowHandle;
                // If the main window handle has no HwndSource, or its root visual is not a Window,
                // dteWindow is null and the dialog is shown without an owner.
                var dteWindow = System.Windows.Interop.HwndSource.FromHwnd(dteWindowHandle)?.RootVisual as Window;
                dialog.Owner = dteWindow;
            }
            else
                dialog.Owner = owner;

            // This resolves to the hiding ShowDialog below because dialog is typed as
            // MessageDialog, so IsModal is set first.
            return dialog.ShowDialog();
        }

        internal static void Show(string message, bool showOkButton = true, bool showCloseButton = false, string okButtonText = "OK", string closeButtonText = "Close", Window owner = null)
        {
            var dialog = new MessageDialog();
            dialog.Message = message;
            dialog.CloseButtonVisible = showCloseButton;
            dialog.OkButtonVisible = showOkButton;
            dialog.OkButton.Content =okButtonText;
            dialog.CloseButton.Content = closeButtonText;
            if (owner is null)
            {
                var dteProcess = Process.GetCurrentProcess();
                var dteWindowHandle = dteProcess.MainWindowHandle;
                var dteWindow = System.Windows.Interop.HwndSource.FromHwnd(dteWindowHandle)?.RootVisual as Window;
                dialog.Owner = dteWindow;
            }
            else
                dialog.Owner = owner;

            dialog.Show();
        }
        /// <summary>
        /// The buttons and checkbox keep whatever visibility and text the XAML gives them; only the
        /// message and title are set.
        /// </summary>
        internal static bool? ShowDialog(string message, string caption)
        {
            var dialog = new MessageDialog();
            dialog.Message = message;
            dialog.Title = caption;

            var dteProcess = Process.GetCurrentProcess();
            var dteWindowHandle = dteProcess.MainWindowHandle;
            var dteWindow = System.Windows.Interop.HwndSource.FromHwnd(dteWindowHandle)?.RootVisual as Window;
            dialog.Owner = dteWindow;

            return dialog.ShowDialog();
        }

        internal static bool? ShowDialog(Action<MessageDialog> setupDialogAction)
        {
            var dialog = new MessageDialog();
            var dteProcess = Process.GetCurrentProcess();
            var dteWindowHandle = dteProcess.MainWindowHandle;
            var dteWindow = System.Windows.Interop.HwndSource.FromHwnd(dteWindowHandle)?.RootVisual as Window;
            // The owner is assigned before the setup action runs, so the action can replace it,
            // for example through SetOwner.
            dialog.Owner = dteWindow;
            setupDialogAction(dialog);
            return dialog.ShowDialog();
        }

        internal void SetOwner(Window owner = null)
        { 
            var dialog = this;
            var dteProcess = Process.GetCurrentProcess();
            var dteWindowHandle = dteProcess.MainWindowHandle;
            var dteWindow = System.Windows.Interop.HwndSource.FromHwnd(dteWindowHandle)?.RootVisual as Window;
            // An explicit owner wins; otherwise the process main window is used, which may be
            // null.
            dialog.Owner = owner ?? dteWindow;
        }



        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            // WPF only lets DialogResult be set on a window opened with ShowDialog, and setting it
            // closes the window. A modeless window must therefore be closed directly.
            if (IsModal)
            {
                this.DialogResult = true;
            }
            else
            {
                Close();
            }
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (IsModal)
            {
                this.DialogResult = false;
            }
            else
            {
                Close();
            }
        }

        public event Action<bool> DoNotAskCheckboxChanged;
        private void DoNotAskCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so the indeterminate state (null) is reported as
            // false.
            DoNotAskCheckboxChanged?.Invoke(DoNotAskCheckBox.IsChecked == true);
        }

        /// <summary>
        /// These members hide the Window methods with new rather than override them. A call through
        /// a plain Window reference skips them and leaves IsModal stale.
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
