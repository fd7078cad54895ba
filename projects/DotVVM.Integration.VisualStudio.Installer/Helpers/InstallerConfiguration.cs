/*
 * Reads installer settings, an offline flag and a version string, from installerConfig.json in the
 * folder of the running assembly.
 */
using System.IO;
using System.Reflection;
using Newtonsoft.Json;

namespace DotVVM.Integration.VisualStudio.Installer.Helpers
{
	public class InstallerConfiguration
	{
		[JsonProperty("isOffline")]
		public bool IsOffline { get; set; }

		[JsonProperty("version")]
		public string Version { get; set; }

		public static InstallerConfiguration Get()
		{
			var folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			var configPath = Path.Combine(folder, "installerConfig.json");
			if (File.Exists(configPath))
			{
				return JsonConvert.DeserializeObject<InstallerConfiguration>(File.ReadAllText(configPath));
			}

			// Without the file, the defaults apply: IsOffline is false and Version is null.
			return new InstallerConfiguration();
		}
	}
}
