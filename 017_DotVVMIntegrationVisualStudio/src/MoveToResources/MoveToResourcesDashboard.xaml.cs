/*
 * WPF window that shows the move-to-resources view model. The view model is set as DataContext
 * before InitializeComponent, the resource key box starts focused with its text selected, and the
 * maximize button is removed through Win32 window styles.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Markup;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases;

namespace DotVVM.Integration.VisualStudio.MoveToResources
{
	public partial class MoveToResourcesDashboard : Window
	{

		/// <summary>
		/// Win32 index of the window style value and the style bit that shows the maximize button.
		/// </summary>
		private const int GWL_STYLE = -16;
		private const int WS_MAXIMIZEBOX = 65536;

		[DllImport("user32.dll", EntryPoint = "GetWindowLong")]
		private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

		[DllImport("user32.dll", EntryPoint = "SetWindowLong")]
		private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

		public DashboardViewModel ViewModel { get; }

		public MoveToResourcesDashboard(DashboardViewModel viewModel)
		{
			ViewModel = viewModel;
			DataContext = viewModel;
			InitializeComponent();

			// Selecting all text means typing replaces the current key.
			resourceKeyTextBox.SelectAll();
			resourceKeyTextBox.Focus();
		}


		/// <summary>
		/// The window handle exists only from SourceInitialized on, and clearing the bit keeps
		/// every other style flag.
		/// </summary>
		private void Window_SourceInitialized(object sender, EventArgs e)
		{
			var hwnd = new WindowInteropHelper((Window)sender).Handle;
			var value = GetWindowLong(hwnd, GWL_STYLE);
			SetWindowLong(hwnd, GWL_STYLE, value & ~WS_MAXIMIZEBOX);
		}

	}
}
