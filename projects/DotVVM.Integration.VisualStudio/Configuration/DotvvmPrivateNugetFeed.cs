/*
 * Adds or updates the private NuGet feed among the user's package sources and stores credentials
 * for it. The constructor reads the package sources once, and IsFeedRegistered and RegisterFeed
 * both work on that snapshot. RegisterFeed writes the whole list back through the same provider.
 * The feed URL is read again from environment configuration on each access.
 */
using System.Collections.Generic;
using System.Linq;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using NuGet.Configuration;
using NuGet.Protocol.Core.Types;

namespace DotVVM.Integration.VisualStudio.Configuration
{
    public class DotvvmPrivateNugetFeed
    {
        private readonly IPackageSourceProvider provider;
        private readonly List<PackageSource> allSources;

        public DotvvmPrivateNugetFeed(ISourceRepositoryProvider sourceRepositoryProvider)
        {
            provider = sourceRepositoryProvider.PackageSourceProvider;
            allSources = provider.LoadPackageSources().ToList();
        }

        private string FeedUrl => EnvironmentConfiguration.Instance.GetApiConfig()
            .GetPrivateNugetFeedUrl();


        public bool IsFeedRegistered()
        {
            return allSources.Any(s => s.Source == FeedUrl);
        }

        public void RegisterFeed(string username, string password)
        {
            // Sources are matched on their exact Source string against the feed URL.
            var sources = allSources.Where(s => s.Source == FeedUrl).ToList();
            if (sources.Count > 1)
            {
                //BE SURE THAT WE DONT HAVE MORE DOTVVM SOURCES
                foreach (var source in sources.Skip(1).ToList())
                {
                    sources.Remove(source);
                }
            }

            // Only the first matching source is updated below.
            var dotvvmSource = sources.FirstOrDefault();

            // If no source matches, a new one named by DefaultDotvvmNugetFeedKey is appended to
            // allSources, so the save below includes it.
            if (dotvvmSource == null)
            {
                var pkgSource = EnvironmentConfiguration.Instance.GetPaths()
                    .DefaultDotvvmNugetFeedKey;

                dotvvmSource = new PackageSource(FeedUrl, pkgSource);
                allSources.Add(dotvvmSource);
            }

            dotvvmSource.IsEnabled = true;
            dotvvmSource.ProtocolVersion = 3;

            // Passing false asks NuGet not to store the password as clear text. Authentication is
            // limited to basic and negotiate.
            dotvvmSource.Credentials = PackageSourceCredential.FromUserInput(dotvvmSource.Name, username,
                password, false, "basic,negotiate");

            // The full snapshot is written back, so all sources read in the constructor are saved
            // along with the change.
            provider.SavePackageSources(allSources);
        }
    }
}
