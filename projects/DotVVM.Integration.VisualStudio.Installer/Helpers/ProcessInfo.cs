/*
 * Snapshots a process as its id, full executable path and main-window title for showing as a
 * blocking process. TryCreate is the only way to build one. It first reads Process.MainModule and,
 * when that throws Win32Exception, falls back to OpenProcess with limited query rights and
 * QueryFullProcessImageName. Any failure or empty path yields false rather than an exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace DotVVM.Integration.VisualStudio.Installer.Helpers
{
	public class ProcessInfo
	{
		public string ExecutablePath { get; }
		public int Id { get; }
		public string Title { get; }
		/// <summary>
		/// Example: an empty title, path C:\x\app.exe and id 42 give "app.exe (42)".
		/// </summary>
		public string DisplayTitle => TitleOrExecutableName + string.Format(" ({0})", Id);
		public string TitleOrExecutableName => !string.IsNullOrEmpty(Title) ? Title : Path.GetFileName(ExecutablePath);


		[Flags]
		enum ProcessAccess : UInt32
		{
			PROCESS_QUERY_LIMITED_INFORMATION = 0x1000,
		}

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool CloseHandle(IntPtr hObject);

		[DllImport("kernel32.dll", SetLastError = true)]
		static extern IntPtr OpenProcess(ProcessAccess dwDesiredAccess, bool bInheritHandle, int dwProcessId);


		[DllImport("kernel32.dll")]
		static extern bool QueryFullProcessImageName(IntPtr hProcess, int dwFlags, [Out] StringBuilder lpExeName, [In][Out] ref int lpdwSize);

		private ProcessInfo(int id, string executablePath, string title)
		{
			Parameter.ThrowIfNullOrEmpty(executablePath, nameof(executablePath));

			ExecutablePath = executablePath;
			Id = id;
			Title = title;
		}


		private static string GetExecutablePath(Process process)
		{
			Parameter.ThrowIfNull(process, nameof(process));

			try
			{
				return process.MainModule.FileName;
			}
			catch (System.ComponentModel.Win32Exception)
			{
				var handle = OpenProcess(ProcessAccess.PROCESS_QUERY_LIMITED_INFORMATION, false, process.Id);

				if (IntPtr.Zero != handle)
				{
					try
					{
						// QueryFullProcessImageName takes the buffer size in and writes the path
						// length back into size, so ToString(0, size) returns just the path.
						var capacity = 1024;
						var builder = new StringBuilder(capacity);
						int size = builder.Capacity;

						if (QueryFullProcessImageName(handle, 0, builder, ref size))
						{
							return builder.ToString(0, size);
						}

					}
					finally
					{
						// The handle is closed whether or not the query succeeds.
						CloseHandle(handle);
					}
				}

				return null;
			}
		}

		public static bool TryCreate(Process process, out ProcessInfo info)
		{
			Parameter.ThrowIfNull(process, nameof(process));

			info = null;

			try
			{
				string executablePath = GetExecutablePath(process);

				if (string.IsNullOrEmpty(executablePath))
				{
					return false;
				}

				info = new ProcessInfo(process.Id, executablePath, process.MainWindowTitle);
				return true;

			}
			catch
			{
				return false;
			}
		}
	}
}
