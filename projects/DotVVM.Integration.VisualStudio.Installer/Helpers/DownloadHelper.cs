/*
 * Downloads a file with WebClient and maps its progress onto the 0–80 part of the installer's
 * progress scale. It reports Downloading at 0 first, then scaled fractions, then Downloaded at 80
 * on completion.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Executors;

namespace DotVVM.Integration.VisualStudio.Installer.Helpers
{
	public class DownloadHelper
	{
		public static async Task DownloadFile(string url, string downloadFileDestination, Action<double, InstallationProgress> progressCallback)
		{
			using (var client = new WebClient())
			{
				client.DownloadProgressChanged += (sender, args) =>
				{
					// Example: 5 MB of 10 MB received gives 0.5 × 80 = 40.
					progressCallback((double) args.BytesReceived / args.TotalBytesToReceive * 80, InstallationProgress.Downloading);
				};

				client.DownloadFileCompleted += (sender, args) =>
				{
					progressCallback(80, InstallationProgress.Downloaded);
				};

				progressCallback(0, InstallationProgress.Downloading);
				await client.DownloadFileTaskAsync(new Uri(url), downloadFileDestination);
			}
		}
	}
}
