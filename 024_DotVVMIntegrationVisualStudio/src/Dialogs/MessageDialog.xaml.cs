/*
 * Shows a message window with optional OK and Close buttons and an optional checkbox, either
 * modally or modelessly. The static helpers build the dialog, pick its owner (the given window, or
 * else the WPF window behind the current process's main window handle) and then show it. The
 * hiding Show and ShowDialog record IsModal before showing, and the button handlers read that flag
 * to choose between setting DialogResult and calling Close.
 */
using DotVVM.Integration.VisualStudio.Converters;
using DotVVM.Integration.VisualStudio.Dialogs.ViewModels;
using DotVVM.Integration.VisualStudio.Resources;

using System;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using DotVVM.Integration.VisualStudio.ProjectSystem;

namespace DotVVM.Integration.VisualStudio.Dialogs
{
	/// <summary>
	/// Interaction logic for MessageDialog.xaml
	/// </summary>
	public partial class MessageDialog
	{
        internal static bool? ShowDialog(
            string message, bool showOkButton = true, bool showCloseButton = false,
            string okButtonText = "OK", string closeButtonText = "Close",
            Window owner = null) {
            // The nested OkButton and CloseButton initializers set Content on the existing XAML
            // buttons rather than replacing them.
            var dialog = new MessageDialog {
                Message = message,
                CloseButtonVisible = showCloseButton,
                OkButtonVisible = showOkButton,
                OkButton = { Content = okButtonText },
                CloseButton = { Content = closeButtonText }
            };

            if (owner == null) {
                var process  = System.Diagnostics.Process.GetCurrentProcess();
                IntPtr handle = process.MainWindowHandle;

                // FromHwnd gives null when no WPF HwndSource wraps the handle, and the as cast
                // gives null for a root that is not a Window, so either way the dialog simply has
                // no owner.
                dialog.Owner = HwndSource.FromHwnd(handle)?.RootVisual as Window;
            } else {
                dialog.Owner = owner;
            }

            // Because dialog is typed as MessageDialog, this calls the hiding ShowDialog below,
            // which sets IsModal first.
            return dialog.ShowDialog();
        }


        /// <summary>
        /// Modeless counterpart of the first helper: same setup and owner choice, but it returns at
        /// once and the buttons close the window.
        /// </summary>
        internal static void Show(string message, bool showOkButton = true, bool showCloseButton = false,
               string okButtonText = "OK", string closeButtonText = "Close", Window owner = null) {
            var dialog = new MessageDialog {
                Message = message,
                CloseButtonVisible = showCloseButton,
                OkButtonVisible = showOkButton,
                OkButton = { Content = okButtonText },
                CloseButton = { Content = closeButtonText }
            };
            if (owner == null) {
                var process = System.Diagnostics.Process.GetCurrentProcess();
                IntPtr handle = process.MainWindowHandle;

                dialog.Owner = HwndSource.FromHwnd(handle)?.RootVisual as Window;
            }
            else {
                dialog.Owner = owner;
            }
            dialog.Show();
        }


        /// <summary>
        /// Only the message and title are set, so button visibility and texts keep the XAML values;
        /// the owner always comes from the main window handle.
        /// </summary>
        internal static bool? ShowDialog(string message, string caption) {
            var dialog = new MessageDialog {
                Message = message,
                Title = caption
            };
            var process = System.Diagnostics.Process.GetCurrentProcess();
            IntPtr handle = process.MainWindowHandle;

            dialog.Owner = HwndSource.FromHwnd(handle)?.RootVisual as Window;
            return dialog.ShowDialog();
        }

        internal static bool? ShowDialog(Action <MessageDialog> setupDialogAction) {
            var dialog = new MessageDialog();

            var process = System.Diagnostics.Process.GetCurrentProcess();
            IntPtr handle = process.MainWindowHandle;

            dialog.Owner = HwndSource.FromHwnd(handle)?.RootVisual as Window;

            // The owner is assigned before this call, so the action can replace it along with any
            // other property before the modal show.
            setupDialogAction(dialog);
            return dialog.ShowDialog();
        }

		public string Message {
            get { return MessageTextblock.Text; }
            set { MessageTextblock.Text = value;}
        }

        public bool ShowCheckbox
        {
            get { return DoNotAskCheckBox.Visibility == Visibility.Visible; }
            // Hidden keeps the checkbox's layout space, while the buttons below use Collapsed and
            // give it up.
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

		public MessageDialog()
		{
			this.InitializeComponent();
		}

        /// <summary>
        /// The argument becomes this dialog's owner; null means the main window.
        /// </summary>
        internal void SetOwner(Window owner = null)
        {
            Owner = owner ?? HwndSource.FromHwnd(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle)?.RootVisual as Window;
        }

        protected void Header_OnInitialized(object sender, EventArgs e)
        {
            Header.Source = (BitmapImage)new ResourceImageConverter().Convert(global::DotVVM.Integration.VisualStudio.Resources.Resources.dotvvm, null, null, null);
        }

        #region Events

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            // WPF allows DialogResult only on a window opened with ShowDialog, and setting it
            // closes that window; a modeless window has to be closed directly.
            if (IsModal) DialogResult = true;
            else Close();
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (IsModal) DialogResult = false;
            else Close();
        }


        public event Action<bool> DoNotAskCheckboxChanged;
        private void DoNotAskCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so an indeterminate state is reported as false.
            DoNotAskCheckboxChanged?.Invoke(DoNotAskCheckBox.IsChecked == true);
        }

        #endregion

        /// <summary>
        /// This hides Window.ShowDialog rather than overriding it, so a call through a Window-typed
        /// reference skips it and leaves IsModal unchanged.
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
