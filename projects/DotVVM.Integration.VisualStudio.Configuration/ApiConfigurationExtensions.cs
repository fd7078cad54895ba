/*
 * Extension methods on ExtensionType that turn configured service addresses into request URLs.
 * Each URL carries the extension type as a query parameter, and download URLs also carry the
 * editor version and, optionally, a specific extension version. Each method fetches the API
 * configuration from EnvironmentConfiguration.Instance at call time, so the result follows
 * whichever test or production server that provider currently selects. Every base address in the
 * returned list becomes one URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotvvmWeb.WebApi.Models.Enums;
using Newtonsoft.Json;
using DotVVM.Integration.VisualStudio.Configuration.Environment;

namespace DotVVM.Integration.VisualStudio.Configuration
{
    public static class ApiConfigurationExtensions
    {
        /// <summary>
        /// Casting the enum to int writes its numeric value, so a type whose value is 2 yields
        /// type=2. Assigning Query replaces any query the base address already had.
        /// </summary>
        public static List<string> GetExtensionSpecificVersionApiUrl(this ExtensionType type)
        {
            var API = EnvironmentConfiguration.Instance.GetApiConfig();

            return API.GetCheckUpdateAddresses()
                .Select(s =>
                {
                    var outBuilder = new UriBuilder(s)
                    {
                        Query = $"type={(int)type}"
                    };
                    return outBuilder.ToString();
                }).ToList();
        }

        public static List<string> GetDownloadExtensionSpecificVersionApiUrl(this ExtensionType type, VisualStudioVersion vsVersion, Version version = null)
        {
            var API = EnvironmentConfiguration.Instance.GetApiConfig();

            List<string> urls = API.GetDownloadExtensionUrls();

            // When version is null the version parameter is left out. Otherwise Version.ToString
            // supplies it, so version 1.2.3 appends version=1.2.3 after the type and vsVersion
            // numbers.
            if(version != null)
            {
                return urls
                    .Select(s =>
                        {
                            var outBuilder = new UriBuilder(s)
                            {
                                Query = $"type={(int)type}&vsVersion={(int)vsVersion}&version={version}"
                            };
                            return outBuilder.ToString();
                        }).ToList();
            }
            else
            {
                return urls
                    .Select(s =>
                        {
                            var outBuilder = new UriBuilder(s)
                            {
                                Query = $"type={(int)type}&vsVersion={(int)vsVersion}"
                            };
                            return outBuilder.ToString();
                        }).ToList();
            }
        }

        /// <summary>
        /// Uses the same pattern as the update check, but over the auto-installer download
        /// addresses, whose list differs between the test and production servers.
        /// </summary>
        public static List<string> GetDownloadAutoInstallerUrl(this ExtensionType type)
        {
            var API = EnvironmentConfiguration.Instance.GetApiConfig();

            return API.GetDownloadAutoInstallerUrls()
                .Select(s =>
                {
                    var outBuilder = new UriBuilder(s)
                    {
                        Query = $"type={(int)type}"
                    };
                    return outBuilder.ToString();
                }).ToList();
        }
    }
}
