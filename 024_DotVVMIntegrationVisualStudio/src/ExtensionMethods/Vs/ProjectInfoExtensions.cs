/*
 * Reads EnvDTE project and item data through COM properties and turns every exception into null
 * instead of letting it reach the caller.
 */
using System;
using System.Collections.Generic;
using EnvDTE;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods.Vs
{
	public static class ProjectInfoExtensions
	{
		private static List<string> GetPossibleFileTypes(this Project project)
		{
			try
			{
				// Collects the canonical names of the active configuration's output groups; any
				// failure returns null, not a partial list.
				var outputGroups = project.ConfigurationManager.ActiveConfiguration.OutputGroups;
				var result = new List<string>();
				foreach (OutputGroup outputGroup in outputGroups)
				{
					result.Add(outputGroup.CanonicalName);
				}
				return result;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static string GetProjectItemFullPath(this ProjectItem item)
		{
			try
			{
				if (item == null) return null;
				var properties = item.Properties;
				// The item's own Properties are used when present; otherwise the Properties of
				// item.Object are read through dynamic.
				if (properties != null)
					return TryGetProperty(properties, "FullPath")?.Value as string;
				dynamic itemisJust = item.Object;
				properties = itemisJust?.Properties as Properties;
				var fullitemisJust = properties as Properties;
				return TryGetProperty(fullitemisJust, "FullPath")?.Value as string;
			}
			catch
			{
				return null;
			}
		}

		public static Property TryGetProperty(this Properties uglyComProperties, string key)
		{
			try
			{
				// Any exception from Item, such as one for a missing key, becomes null.
				return uglyComProperties.Item(key);
			}
			catch
			{
				return null;
			}
		}
	}
}
