using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using Microsoft.Win32;
using Newtonsoft.Json;
using Xunit;

namespace DotVVM.Integration.VisualStudio.Installer.Tests
{
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class InstallerCollection
    {
        public const string Name = "Installer environment";
    }

    /// <summary>
    /// One environment for the whole run (the installer reads its configuration once per process): the user's
    /// AppData, LocalAppData and Mono's registry point at a temp folder, and the web API addresses in the
    /// extension's configuration file point at a local HTTP server.
    /// </summary>
    internal static class TestEnvironment
    {
        public static string Root { get; }

        public static TestServer Server { get; }

        static TestEnvironment()
        {
            Root = Path.Combine(Path.GetTempPath(), "dotvvm-installer-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "AppData"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "LocalAppData"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "Registry", "Machine"));
            // Mono keeps HKEY_CURRENT_USER under $HOME/.mono/registry and reads HOME only at start-up,
            // so its user store is pointed at the temp folder before the first registry access.
            var keyHandler = typeof(RegistryKey).Assembly.GetType("Microsoft.Win32.KeyHandler")
                ?? throw new InvalidOperationException("These tests use Mono's file-backed registry.");
            keyHandler.GetField("user_store", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Path.Combine(Root, "Registry", "User"));

            Server = new TestServer();

            var config = DotvvmTemporaryEnvironmentConfiguration.GetDefaultConfiguration();
            config.ProductionDomain = Server.BaseUrl;
            config.DownloadExtension = new List<string> { Server.BaseUrl + "api/extension/DownloadExtension" };
            var paths = new DotvvmExtensionEnvironmentPaths(new EnvironmentFolderPathsProvider());
            Directory.CreateDirectory(paths.ProfileDataPath);
            File.WriteAllText(paths.TempConfigurationPath, JsonConvert.SerializeObject(config));

            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                Server.Dispose();
                try { Directory.Delete(Root, true); } catch (IOException) { }
            };
        }

        public static string NewFolder()
        {
            var path = Path.Combine(Root, "work", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static byte[] Zip(params (string Name, byte[] Content)[] entries)
        {
            using (var stream = new MemoryStream())
            {
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    foreach (var entry in entries)
                    {
                        using (var entryStream = zip.CreateEntry(entry.Name).Open())
                            entryStream.Write(entry.Content, 0, entry.Content.Length);
                    }
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// An extension archive as the web API serves it: a zip holding one .vsix with a manifest of the given version.
        /// </summary>
        public static byte[] ExtensionArchive(string version)
        {
            var manifest = "<PackageManifest Version=\"2.0.0\" xmlns=\"http://schemas.microsoft.com/developer/vsx-schema/2011\">" +
                           $"<Metadata><Identity Id=\"DotVVM\" Version=\"{version}\" Language=\"en-US\" Publisher=\"test\" /></Metadata></PackageManifest>";
            var vsix = Zip(("extension.vsixmanifest", Encoding.UTF8.GetBytes(manifest)),
                ("DotVVM.Integration.VisualStudio.dll", Encoding.UTF8.GetBytes("dll")));
            return Zip(("DotVVM.vsix", vsix), ("readme.txt", Encoding.UTF8.GetBytes("readme")));
        }
    }
}
