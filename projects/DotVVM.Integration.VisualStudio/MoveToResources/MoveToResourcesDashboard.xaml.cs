/*
 * Window for the move-to-resources dialog: it binds the view model, preselects and focuses the
 * resource key box, and removes the maximize button from the native window.
 */
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System;

namespace DotVVM.Integration.VisualStudio.MoveToResources
{
    public partial class MoveToResourcesDashboard : Window
    {
        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x10000;

        public MoveToResourcesDashboard(DashboardViewModel viewModel)
        {
            ViewModel = viewModel;
            DataContext = viewModel;

            InitializeComponent();
            resourceKeyTextBox.SelectAll();
            resourceKeyTextBox.Focus();
        }

        public DashboardViewModel ViewModel { get; }

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            var hwnd = new WindowInteropHelper((Window)sender).Handle;
            var style = GetWindowLong(hwnd, GWL_STYLE);
            // Clearing the WS_MAXIMIZEBOX bit in the style read and written back through user32
            // hides the maximize button, and this step needs the native handle, which exists once
            // SourceInitialized fires.
            SetWindowLong(hwnd, GWL_STYLE, style & ~WS_MAXIMIZEBOX);
        }
    }
}
