/*
 * Wraps EnvDTE COM calls so that failures become null results instead of exceptions.
 */
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods.Vs
{
    public static class ProjectInfoExtensions
    {
        /// <summary>
        /// Collects the canonical names of the active configuration's output groups. Any exception,
        /// such as on an unloaded project, gives null.
        /// </summary>
        private static List<string>? GetPossibleFileTypes(this EnvDTE.Project project)
        {
            try
            {
                var outputGroups = project.ConfigurationManager.ActiveConfiguration.OutputGroups;

                var outputTypes = new List<string>();
                foreach (EnvDTE.OutputGroup outputGroup in outputGroups)
                {
                    outputTypes.Add(outputGroup.CanonicalName);
                }

                return outputTypes;
            }
            catch (System.Exception)
            {
                // This happens when the project isn't loaded. Just return default.
                return null;
            }
        }

        public static string? GetProjectItemFullPath(this EnvDTE.ProjectItem? item)
        {
            try
            {
                if (item == null)
                {
                    return null;
                }
                var properties = item.Properties;
                if (properties != null)
                {
                    // A missing property comes back null, and a Value that is not a string also
                    // yields null.
                    var fullPath = properties.TryGetProperty("FullPath");
                    return fullPath?.Value as string;
                }
			}
			catch
			{
                // ignored
			}

			return null;
        }

        public static EnvDTE.Property? TryGetProperty(this EnvDTE.Properties uglyComProperties, string key)
        {
            try
            {
				// Item throws when the key is absent, and any such exception is turned into null.
				return uglyComProperties.Item(key);
			}
			catch
			{
                return null;
			}
        }
	}
}
