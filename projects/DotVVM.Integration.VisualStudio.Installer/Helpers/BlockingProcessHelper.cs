/*
 * Finds running processes that would block installing into the target Visual Studio installations:
 * every devenv process, plus any process whose executable lies under a SKU's BlockPath. The
 * installer's own process is skipped by comparing executable paths. A matching VBCSCompiler
 * process is killed through TryKill and reported only if it survives. anyVsInstances reports
 * whether any devenv was seen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DotVVM.Integration.VisualStudio.Installer.ViewModels;

namespace DotVVM.Integration.VisualStudio.Installer.Helpers
{
	public static class BlockingProcessHelper
	{
		private const string DevenvExeName = "devenv";
		private const string VBCSCompileExeName = "VBCSCompiler";

		internal static IEnumerable<ProcessInfo> GetBlockingProcesses(IEnumerable<SupportedVSSKU> targetSkus, out bool anyVsInstances)
		{
			IList<Uri> blockPaths =  new List<Uri>();
			foreach (var s in targetSkus)
			{
				if (!string.IsNullOrEmpty(s.BlockPath))
				{
					// Appending ".\" before GetFullPath leaves a trailing separator, so the Uri
					// names the folder itself and IsBaseOf matches executables inside it.
					blockPaths.Add(new Uri(Path.GetFullPath(Path.Combine(s.BlockPath, $".{Path.DirectorySeparatorChar}"))));
				}
			}

			ProcessInfo.TryCreate(Process.GetCurrentProcess(), out var currentProcessInfo);

			anyVsInstances = false;
			var result = new List<ProcessInfo>();
			foreach (var p in Process.GetProcesses())
			{
				if (ProcessInfo.TryCreate(p, out var info) &&
						!string.Equals(currentProcessInfo.ExecutablePath, info.ExecutablePath, StringComparison.OrdinalIgnoreCase))
				{
					var executableUri = new Uri(info.ExecutablePath);
					var isDevenv1 = string.Equals(DevenvExeName, p.ProcessName,
							StringComparison.OrdinalIgnoreCase);
					
					anyVsInstances |= isDevenv1;
					
					if (isDevenv1 || blockPaths.Any(u => u.IsBaseOf(executableUri)))
					{
						if (string.Equals(VBCSCompileExeName, p.ProcessName, StringComparison.OrdinalIgnoreCase) && p.TryKill(5))
						{
							continue;
						}

						result.Add(info);
					}
				}
			}

			return result;
		}
	}
}
