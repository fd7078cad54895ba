/*
 * Detects or registers the private NuGet feed whose URL comes from the environment's API
 * configuration, using the machine's default NuGet settings. Package sources are loaded once at
 * construction, so sources that others add later are not seen by this instance.
 */
using System.Collections.Generic;
using System.Linq;
using NuGet.Configuration;
using DotVVM.Integration.VisualStudio.API;
using DotVVM.Integration.VisualStudio.Configuration.Environment;

namespace DotVVM.Integration.VisualStudio.Configuration
{
    public class DotvvmPrivateNugetFeed
    {

        private readonly List<PackageSource> allSources;
        private readonly PackageSourceProvider provider;

        public DotvvmPrivateNugetFeed() {
            this.provider = new PackageSourceProvider(Settings.LoadDefaultSettings(null, null, null));
            this.allSources = provider.LoadPackageSources().ToList();
        }

        string FeedUrl => EnvironmentConfiguration.Instance.GetApiConfig().GetPrivateNugetFeedUrl();

        public bool IsFeedRegistered()
        {
            // Uses an exact, case-sensitive string comparison, so a URL that differs only in case
            // or a trailing slash counts as unregistered.
            return this.allSources.Any(s => s.Source == this.FeedUrl);
        }

        public void RegisterFeed(string username, string password) {
            var currentSources = this.allSources.Where(s => s.Source == this.FeedUrl).ToList();
            if (currentSources.Count > 1) {
                foreach (var source in currentSources.Skip(1).ToList()) {
                    currentSources.Remove(source);
                }

            }
            

            // Reuses the first source with the feed URL. If none exists, a new source named by
            // DefaultDotvvmNugetFeedKey is appended to the loaded list.
            var myFeed = currentSources.FirstOrDefault();
            if (myFeed == null)
            {
                var defaultDotvvmNugetFeedKey = EnvironmentConfiguration.Instance.GetPaths().DefaultDotvvmNugetFeedKey;
                myFeed = new PackageSource(this.FeedUrl, defaultDotvvmNugetFeedKey, isEnabled: true);
                this.allSources.Add(myFeed);
            }
            myFeed.IsEnabled = true;
            myFeed.ProtocolVersion = 3;
            // The false argument keeps NuGet from saving the password in clear text.
            // SavePackageSources then writes back the whole loaded list, not just this feed.
            myFeed.Credentials = PackageSourceCredential.FromUserInput(myFeed.Name, username, password, false);

            this.provider.SavePackageSources(allSources);
        }

    }
}
