/*
 * Installs or uninstalls a VSIX package by running VSIXInstaller.exe from the given Visual Studio
 * directory. Both public methods build a quiet command line that can name a SKU, version and
 * instance id, plus a temp log file. The installer then runs in a loop of up to three tries. Exit
 * codes 0, 1001 and 1002 count as success. A failed run waits three seconds before the next try,
 * and exceptions are logged locally and retried.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Logging;

namespace DotVVM.Integration.VisualStudio.Installer.Helpers
{
    public class VsixInstallerHelper
    {
        public static Task InstallExtension(string visualStudioDirectory, string vsixPath, string skuName = null, string skuVersion = null, string instanceId = null)
        {
            // A null instance id yields an empty array, which leaves /instanceIds off the command
            // line.
            var instanceIdArgs = new[] { instanceId }.Where(i => i != null).ToArray();

            var args = GetInstallArguments(vsixPath, skuName, skuVersion, instanceIdArgs);
            return Retry(() => RunVsixInstaller(visualStudioDirectory, args));
        }

        public static Task UninstallExtension(string visualStudioDirectory, string extensionId, string skuName = null, string skuVersion = null, string instanceId = null)
        {
            var instanceIdArgs = new[] { instanceId }.Where(i => i != null).ToArray();
            
            var args = GetUninstallArguments(extensionId, skuName, skuVersion, instanceIdArgs);
            return Retry(() => RunVsixInstaller(visualStudioDirectory, args));
        }

        /// <summary>
        /// result holds the last completed run. If every try threw, it stays null and a generic
        /// error is thrown; otherwise a failed last run throws with its exit code.
        /// </summary>
        private static async Task Retry(Func<Task<VsixResult>> action)
        {
            VsixResult result = null;

            const int attempts = 3;
            for (var i = 0; i < attempts; i++)
            {
                try
                {
                    result = await action();
                    if (result.Success)
                        return;

                    // The delay follows only an unsuccessful run; an exception skips it and
                    // retries at once.
                    await Task.Delay(3000);
                }
                catch (Exception exception)
                {
                    Diagnostics.LogLocally("The VSIX could not be installed or uninstalled! " + exception);
                }
            }

            if (result == null)
            {
                throw new Exception("The VSIX package could not be installed or uninstalled!");
            }

            if (!result.Success)
            {
                throw new Exception($"The VSIX package could not be installed or uninstalled! The exit code was {result.ExitCode}.");
            }
        }

        private static List<string> GetInstallArguments(string vsixPath, string skuName, string skuVersion, string[] instanceIds)
        {
            var argumentList = new List<string>();

            // quiet
            argumentList.Add("/q");

            if (!string.IsNullOrEmpty(skuName))
            {
                // The version is added only together with a SKU name; a version without a name is
                // ignored.
                argumentList.Add("/s:" + skuName);

                if (!string.IsNullOrEmpty(skuVersion))
                {
                    argumentList.Add("/v:" + skuVersion);
                }
            }

            // The log path is chosen once, when the arguments are built, so every retry of the
            // same call reuses that file.
            argumentList.Add($"/l:\"{GetLogFilePath()}\"");

            if (instanceIds.Length != 0)
            {
                // Example: instance id "abc" gives /instanceIds:abc.
                argumentList.Add($"/instanceIds:{string.Join(",", instanceIds)}");
            }

            // package name
            argumentList.Add("\"" + vsixPath + "\"");
            return argumentList;
        }

        private static List<string> GetUninstallArguments(string extensionId, string skuName, string skuVersion, string[] instanceIds)
        {
            var argumentList = new List<string>();

            // quiet
            argumentList.Add("/q");

            if (!string.IsNullOrEmpty(skuName))
            {
                argumentList.Add("/s:" + skuName);

                if (!string.IsNullOrEmpty(skuVersion))
                {
                    argumentList.Add("/v:" + skuVersion);
                }
            }

            argumentList.Add($"/l:\"{GetLogFilePath()}\"");

            if (instanceIds.Length != 0)
            {
                argumentList.Add($"/instanceIds:{string.Join(",", instanceIds)}");
            }

            // extension id
            argumentList.Add($"/u:\"{extensionId}\"");
            return argumentList;
        }

        private static async Task<VsixResult> RunVsixInstaller(string visualStudioDirectory, List<string> args)
        {
            // Arguments are joined with single spaces, so paths rely on the quotes the builders
            // add around them.
            var info = new ProcessStartInfo
            {
                UseShellExecute = false,
                WorkingDirectory = visualStudioDirectory,
                FileName = Path.Combine(visualStudioDirectory, "VSIXInstaller.exe"),
                Arguments = string.Join(" ", args),
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            };

            // Starting the installer and waiting for it blocks, so it runs on the thread pool.
            return await Task.Run(() =>
            {

				Diagnostics.LogLocally($"Starting VSIXInstaller.exe: {Environment.NewLine}\"{info.FileName}\" {info.Arguments}");
                var process = Process.Start(info);
                process.WaitForExit();

                Diagnostics.LogLocally($"VSIXInstaller.exe exited with exit code {process.ExitCode}.");
                // Exit codes 1023 and 2004 set IsFilesOrProcessesPending but are not successes, so
                // Retry tries again.
                return new VsixResult { ExitCode = process.ExitCode, Success = process.ExitCode == 0 || process.ExitCode == 1001 || process.ExitCode == 1002, IsFilesOrProcessesPending = process.ExitCode == 1023 || process.ExitCode == 2004 };
            });
        }

	    private static string GetLogFilePath()
	    {
		    // A GUID in the name keeps log files from separate calls apart.
		    var path = Path.Combine(Path.GetTempPath(), $"dotvvm_{Guid.NewGuid()}.log");
		    Diagnostics.LogLocally($"VSIXInstaller.exe log path: {path}");
		    return path;
	    }
    }
}
