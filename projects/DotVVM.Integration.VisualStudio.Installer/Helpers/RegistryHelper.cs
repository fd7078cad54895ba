/*
 * Opens keys under HKEY_CURRENT_USER, mostly Visual Studio's per-version keys, by walking path
 * fragments one subkey at a time. It deletes values and subkey trees through
 * RetryLogicHelper.Retry. At a missing segment the strategy decides the outcome: throw, create the
 * segment, or otherwise return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Logging;
using Microsoft.Win32;

namespace DotVVM.Integration.VisualStudio.Installer.Helpers
{
	public static class RegistryHelper
	{
		private const string VisualStudioKey = @"SOFTWARE\Microsoft\VisualStudio";

		public static RegistryKey OpenPath(RegistryKey key, RegistryKeyStrategy strategy, params string[] fragments)
		{
			// Fragments may contain backslashes, so all are split into single segments; the
			// VisualStudio key, a version and "ExtensionManager" become five steps.
			foreach (var sub in fragments.SelectMany(f => f.Split('\\')))
			{
				// Each segment is opened writable so the returned key can be passed to the delete
				// helpers below.
				var newKey = key.OpenSubKey(sub, writable: true);
				if (newKey == null && strategy == RegistryKeyStrategy.ThrowIfNotExists)
				{
					throw new Exception($"The registry key {string.Join(@"\", fragments)} was not found!");
				}
				else if (newKey == null && strategy == RegistryKeyStrategy.CreateIfNotExists)
				{
					newKey = key.CreateSubKey(sub, true);
				}
				key = newKey;
				// Under any other strategy, a missing segment ends the walk with null.
				if (key == null) return null; // key wasn't found
			}
			return key;
		}

		public static RegistryKey OpenExtensionManagerKey(string version, RegistryKeyStrategy strategy)
		{
			var key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
			return OpenPath(key, strategy, VisualStudioKey, version, "ExtensionManager");
		}

		public static RegistryKey OpenVisualStudioManagerKey(string version, RegistryKeyStrategy strategy)
		{
			var key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
			return OpenPath(key, strategy, VisualStudioKey, version);
		}

		public static RegistryKey OpenVisualStudioConfigManagerKey(string version, RegistryKeyStrategy strategy)
		{
			var key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
			return OpenPath(key, strategy, VisualStudioKey, version + "_Config");
		}

		public static RegistryKey OpenPrironiaProductGroupKey(RegistryKeyStrategy strategy)
		{
			var key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
			return OpenPath(key, strategy, @"SOFTWARE\{823EC690-08F4-4E82-B2A9-01399B8DE0CE}");
		}

		/// <summary>
		/// Runs on the thread pool inside Retry for up to five attempts; DeleteValue throws for a
		/// missing name, so that case is retried and then rethrown.
		/// </summary>
		public static async Task DeleteRegistryValue(RegistryKey key, string name)
		{
			await RetryLogicHelper.Retry(async () =>
			{
				void An()
				{
					key.DeleteValue(name);
				}

				await Task.Run(An).ConfigureAwait(false);
			});
		}

		public static async Task DeleteRegistryValues(RegistryKey key, IEnumerable<string> names)
		{
			foreach (var n in names)
			{
				await DeleteRegistryValue(key, n);
			}
		}
		
		public static async Task DeleteRegistrySubKey(RegistryKey key, string name)
		{
			await RetryLogicHelper.Retry(async () =>
			{
				void An()
				{
					// Passing false makes a missing subkey a no-op instead of an error.
					key.DeleteSubKeyTree(name, false);
				}

				await Task.Run(An).ConfigureAwait(false);
			});
		}

		public static async Task DeleteRegistrySubKeys(RegistryKey key, IEnumerable<string> names)
		{
			// Names are deleted in order; the first one that fails all retries stops the loop.
			foreach (var n in names)
			{
				await DeleteRegistrySubKey(key, n);
			}
		}
	}
}
