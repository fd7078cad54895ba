/*
 * Writes timestamped lines to a "DotVVM" pane of the Visual Studio output window. The pane is
 * created once through the DTE automation object and shared in a static field. COM failures while
 * getting the pane or writing to it are logged and swallowed, so callers never see them.
 */
using System;
using System.Collections.Generic;
using DotVVM.Integration.VisualStudio.DotvvmWizard;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Helpers;
using DotVVM.Integration.VisualStudio.Logging;
using EnvDTE;

namespace DotVVM.Integration.VisualStudio.InfoBarService
{
	public static class DotvvmOutputWindow
	{
		private static EnvDTE.OutputWindowPane pane;
		
		private static EnvDTE.OutputWindowPane EnsurePane()
		{
			try
			{
				// Double-checked locking on locker means concurrent first calls add only one pane.
				if (pane == null)
				{
					lock (locker)
					{
						if (pane == null)
						{
							pane = ((EnvDTE80.DTE2)DTEHelper.DTE).ToolWindows.OutputWindow.OutputWindowPanes.Add("DotVVM");
                        }
                    }
				}
				return pane;
			}
			catch (System.Runtime.InteropServices.COMException ex)
			{
				LogError(ex, "EnsurePane");
			}
			// Returned after a COM failure; WriteLine then skips the write through its
			// null-conditional call.
			return null;
		}

		public static void WriteLine(string message, bool activatePrevPane = true)
		{
			try
			{
				// Remembers the pane that was active before the write and reactivates it
				// afterwards, so the user's chosen pane stays in front.
				var prev = activatePrevPane ? ((EnvDTE80.DTE2)DTEHelper.DTE).ToolWindows.OutputWindow.ActivePane : null;
				EnsurePane()?.OutputString(DateTime.Now.ToString() + ": " + message + "\n");
				prev?.Activate();
			}
			catch (System.Runtime.InteropServices.COMException ex)
			{
				LogError(ex, "WriteLine");
			}
		}

		public static void WriteDebug(string message, bool activatePrevPane = true)
		{
		}

		private static void LogError(System.Runtime.InteropServices.COMException ex, string functionName)
		{
			ex.Log(new Dictionary<string, string> {
						 { "Friendly description: ", "Cannot write to output window. It could not be obtained by any means." },               
						 { "Method:", $"DotvvmOutputWindow.{functionName}" },
				   });
		}
		
		private static object locker = new object();

	}
}
