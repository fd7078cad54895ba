/*
 * Kills a process with repeated attempts, pausing 100 ms after each Kill call and ignoring errors
 * from the kill.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace DotVVM.Integration.VisualStudio.Installer.Helpers
{
	internal static class ProcessExtensions
	{
		private static readonly TimeSpan KillInterval = TimeSpan.FromMilliseconds(100);

		/// <summary>
		/// Returns whether the process has exited after at most attempts tries; with zero attempts
		/// it only checks once.
		/// </summary>
		public static bool TryKill(this Process process, int attempts = 5)
		{
			for (var i = 0; i < attempts; i++)
			{
				if (ProcessHasExited(process))
				{
					break;
				}

				try
				{
					process.Kill();
					Thread.Sleep(KillInterval);
				}
				catch
				{
					// Eat exceptions
				}
			}

			return ProcessHasExited(process);
		}

		/// <summary>
		/// A Win32Exception from HasExited, such as denied access, counts as still running.
		/// </summary>
		private static bool ProcessHasExited(Process process)
		{
			try
			{
				return process.HasExited;
			}
			catch (System.ComponentModel.Win32Exception)
			{
				return false;
			}
		}
	}
}
