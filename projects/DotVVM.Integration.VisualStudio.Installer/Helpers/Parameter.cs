/*
 * Argument guards that throw ArgumentNullException; the string variant treats an empty string the
 * same as null.
 */
using System;

namespace DotVVM.Integration.VisualStudio.Installer.Helpers
{
	internal static class Parameter
	{
		public static void ThrowIfNull(object value, string paramName)
		{
			if (value == null)
				throw new ArgumentNullException(paramName);
		}

		public static void ThrowIfNullOrEmpty(string value, string paramName)
		{
			if (string.IsNullOrEmpty(value))
				throw new ArgumentNullException(paramName);
		}
	}
}
