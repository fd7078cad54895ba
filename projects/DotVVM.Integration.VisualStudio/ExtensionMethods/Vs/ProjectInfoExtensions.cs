/*
 * Reads data from Visual Studio automation objects and wraps each COM access in try/catch, so a
 * failure becomes a null result instead of an exception.
 */
using System;
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods.Vs
{
    public static class ProjectInfoExtensions
    {
        private static List<string> GetPossibleFileTypes(this EnvDTE.Project project)
        {
            try
            {
                // Collects the canonical names of the active configuration's output groups, or
                // returns null rather than an empty list if any part of the chain throws.
                var outputGroups = project.ConfigurationManager.ActiveConfiguration.OutputGroups;
                var keys = new List<string>();
                foreach (EnvDTE.OutputGroup group in outputGroups)
                {
                    keys.Add(group.CanonicalName);
                }

                return keys;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string GetProjectItemFullPath(this EnvDTE.ProjectItem item)
        {
            try
            {
                if (item == null) return null;
                var properties = item.Properties;
                // Null when the item is null, has no FullPath property, holds a value that is not
                // a string, or throws while being read.
                return properties?.TryGetProperty("FullPath")?.Value as string;
            }
            catch
            {
                return null;
            }
        }

        public static EnvDTE.Property TryGetProperty(this EnvDTE.Properties uglyComProperties, string key)
        {
            try
            {
                foreach (EnvDTE.Property property in uglyComProperties)
                {
                    // Linear scan with an ordinal, case-sensitive name match, in which the first
                    // match wins.
                    if (property.Name == key) return property;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }
    }
}
