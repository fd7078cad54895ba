/*
 * Provides file-system steps for the installer. File and directory deletes run on the thread pool
 * inside RetryLogicHelper.Retry, so each gets up to five tries one second apart. Copying uses
 * asynchronous sequential streams, and zip extraction runs on the thread pool.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Logging;

namespace DotVVM.Integration.VisualStudio.Installer.Helpers
{
	public class FileSystemHelper
	{
		public static async Task SafeDeleteFile(string fileName)
		{
			await RetryLogicHelper.Retry(async () =>
			{
				void An()
				{
					File.Delete(fileName);
				}

				await Task.Run(An).ConfigureAwait(false);
			});
		}
		
		public static async Task SafeDeleteDirectory(string directory)
		{
			await RetryLogicHelper.Retry(async () =>
			{
				void An()
				{
					if (Directory.Exists(directory))
					{
						// Deletes recursively; the Exists check lets an already missing directory
						// count as success rather than a retried failure.
						Directory.Delete(directory, true);
					}
				}

				await Task.Run(An).ConfigureAwait(false);
			});
		}

		public static async Task CopyFileAsync(string sourceFile, string destinationFile)
		{
			using (var sourceStream = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.Asynchronous | FileOptions.SequentialScan))
			using (var destinationStream = new FileStream(destinationFile, FileMode.Create, FileAccess.Write, FileShare.None, 4096, FileOptions.Asynchronous | FileOptions.SequentialScan))
				await sourceStream.CopyToAsync(destinationStream);
		}

		public static void EnsureDirectoryCreated(string destination)
		{
			if (!Directory.Exists(destination))
			{
				Directory.CreateDirectory(destination);
			}
		}

		public static async Task ExtractZipFile(string zipFile, string destinationDirectory)
		{
			await Task.Run(() => {
				ZipFile.ExtractToDirectory(zipFile, destinationDirectory);
			}).ConfigureAwait(false);
		}
	}
}
