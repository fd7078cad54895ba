/*
 * Lists running processes named devenv, msbuild and PerfWatson2; GetProcessesByName matches the
 * name without extension, and each call returns a fresh snapshot list.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.Installer.Helpers
{
	public class InstallationProcessHelper
	{
		public static List<Process> GetRunningInstances()
		{
			return Process.GetProcessesByName("devenv").ToList();
		}

		public static List<Process> GetRunningMsBuildInstances()
		{
			return Process.GetProcessesByName("msbuild").ToList();
		}

		public static List<Process> GetRunningPerfWatson2Instances()
		{
			return Process.GetProcessesByName("PerfWatson2").ToList();
		}
	}
}
