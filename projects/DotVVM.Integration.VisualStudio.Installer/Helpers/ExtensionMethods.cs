/*
 * Adds a string Contains overload that takes a StringComparison and is true when IndexOf finds the
 * text, and a filter over a registry key's subkey names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace DotVVM.Integration.VisualStudio.Installer.Helpers
{
	public static class ExtensionMethods
	{
		public static bool Contains(this string baseText, string text, StringComparison comparison)
		{
			return baseText.IndexOf(text, comparison) > -1;
		}
		
		public static IEnumerable<string> FindSubKeyNames(this RegistryKey key, Func<string, bool> condition)
		{
			return key.GetSubKeyNames().Where(condition);
		}
	}
}
