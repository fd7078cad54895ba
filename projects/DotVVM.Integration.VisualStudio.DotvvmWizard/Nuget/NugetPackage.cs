/*
 * Defines a static catalogue of NuGet package presets for the wizard. Each public static field is
 * one NugetPackage holding a package id and a version, and all of them point at the default feed.
 * Packages that follow the target .NET version come in three presets each (V80, V90, V100).
 * PackageVersionDictionary groups those presets so a caller picks a NetCoreVersion first and a
 * NugetPackageEnum second. DotvvmVersionDictionary maps a DotVVM version string to the versions of
 * the DotVVM package family; its only key, "5.0", equals StableDotvvmVersion, so a lookup of the
 * stable version finds an entry. The presets are shared mutable objects, so a caller that changes
 * a property changes it for every later user.
 */
using System;
using System.Collections.Generic;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Dialogs;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Nuget
{
    /// <summary>
    /// Plain mutable holder for one package reference with no validation: Id and Version stay null
    /// unless set, while SourceUrl starts at the default feed.
    /// </summary>
    public class NugetPackage
    {
        /// <summary>
        /// Not unique across presets: the three Bootstrap presets share one Id, and each
        /// per-version family repeats its Id three times, differing only in Version.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Kept as a raw string that nothing here parses or compares, so any ordering such as
        /// "10.0.0" against "9.0.3" is up to whoever consumes it.
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// Every preset below keeps this default, since none of their initializers sets SourceUrl.
        /// </summary>
        public string SourceUrl { get; set; } = "https://api.nuget.org/v3/index.json";
        
        /// <summary>
        /// Minimum .NET Framework version.
        /// </summary>
        public static string MinDotNetFrameworkVersion { get; } = "4.7.2";
        
        /// <summary>
        /// Stable DotVVM version used for new projects.
        /// </summary>
        public static string StableDotvvmVersion { get; } = "5.0";
    #region microsoft_Web_LibraryManager_Build
        /// <summary>
        /// These are public static fields rather than read-only ones, so any caller can reassign
        /// them or change their properties at run time.
        /// </summary>
        public static NugetPackage MicrosoftWebLibraryManagerBuild = new NugetPackage()
        {
            Id = "Microsoft.Web.LibraryManager.Build",
            Version = "2.1.175"
        };
    #endregion
    #region system_IdentityModel_Tokens_Jwt
        /// <summary>
        /// This preset and the five that follow each carry Version "6.25.1" as a separate literal,
        /// so moving the set to another version means editing all six.
        /// </summary>
        public static NugetPackage SystemIdentityModelTokensJwt = new NugetPackage()
        {
            Id = "System.IdentityModel.Tokens.Jwt",
            Version = "6.25.1"
        };
    #endregion
    #region microsoft_IdentityModel_Tokens
        public static NugetPackage MicrosoftIdentityModelTokens = new NugetPackage()
        {
            Id = "Microsoft.IdentityModel.Tokens",
            Version = "6.25.1"
        };
    #endregion
    #region microsoft_IdentityModel_Logging
        public static NugetPackage MicrosoftIdentityModelLogging = new NugetPackage()
        {
            Id = "Microsoft.IdentityModel.Logging",
            Version = "6.25.1"
        };
    #endregion
    #region microsoft_IdentityModel_Abstractions
        public static NugetPackage MicrosoftIdentityModelAbstractions = new NugetPackage()
        {
            Id = "Microsoft.IdentityModel.Abstractions",
            Version = "6.25.1"
        };
    #endregion
    #region microsoft_IdentityModel_JsonWebTokens
        public static NugetPackage MicrosoftIdentityModelJsonWebTokens = new NugetPackage()
        {
            Id = "Microsoft.IdentityModel.JsonWebTokens",
            Version = "6.25.1"
        };
    #endregion
    #region microsoft_IdentityModel_Protocols
        public static NugetPackage MicrosoftIdentityModelProtocols = new NugetPackage()
        {
            Id = "Microsoft.IdentityModel.Protocols",
            Version = "6.25.1"
        };
    #endregion
    #region microsoft_IdentityModel_Protocols_OpenIdConnect
        public static NugetPackage MicrosoftIdentityModelProtocolsOpenIdConnect = new NugetPackage()
        {
            Id = "Microsoft.IdentityModel.Protocols.OpenIdConnect",
            Version = "6.25.1"
        };
    #endregion
    #region system_Text_Encoding
        public static NugetPackage SystemTextEncoding = new NugetPackage()
        {
            Id = "System.Text.Encoding",
            Version = "4.3.0"
        };
    #endregion
    #region system_Text_Encodings_Web
        /// <summary>
        /// This preset and the next share "4.7.2", while the preset just above stays at "4.3.0".
        /// </summary>
        public static NugetPackage SystemTextEncodingsWeb = new NugetPackage()
        {
            Id = "System.Text.Encodings.Web",
            Version = "4.7.2"
        };
    #endregion
    #region system_Text_Json
        public static NugetPackage SystemTextJson = new NugetPackage()
        {
            Id = "System.Text.Json",
            Version = "4.7.2"
        };
    #endregion
    #region microsoft_Bcl_AsyncInterfaces
        public static NugetPackage MicrosoftBclAsyncInterfaces = new NugetPackage()
        {
            Id = "Microsoft.Bcl.AsyncInterfaces",
            Version = "1.1.0"
        };
    #endregion
    #region bootstrap
        /// <summary>
        /// The Bootstrap 3, 4 and 5 presets all use Id "bootstrap", so only the field a caller
        /// chooses decides which Version a project gets.
        /// </summary>
        public static NugetPackage Bootstrap = new NugetPackage()
        {
            Id = "bootstrap",
            Version = "3.4.1"
        };
    #endregion
    #region bootstrap_4
        public static NugetPackage BootstrapFour = new NugetPackage()
        {
            Id = "bootstrap",
            Version = "4.6.0"
        };
    #endregion
    
    #region bootstrap_5
        public static NugetPackage BootstrapFive = new NugetPackage()
        {
            Id = "bootstrap",
            Version = "5.2.3"
        };
    #endregion
    #region jquery
        public static NugetPackage jQuery = new NugetPackage()
        {
            Id = "jQuery",
            Version = "3.4.1"
        };
    #endregion
    #region entity_framework
        /// <summary>
        /// Single fixed-version preset; unlike the per-version families further down, it has no
        /// V80/V90/V100 variants and no entry in PackageVersionDictionary.
        /// </summary>
        public static NugetPackage EntityFramework = new NugetPackage()
        {
            Id = "EntityFramework",
            Version = "6.2.0"            
        };
    #endregion
        #region microsoft_AspNet_Identity_Core
        /// <summary>
        /// Paired with the next preset at "2.2.3"; the two are separate literals to keep in step.
        /// </summary>
        public static NugetPackage MicrosoftAspNetIdentityCore = new NugetPackage()
        {
            Id = "Microsoft.AspNet.Identity.Core",
            Version = "2.2.3"            
        };
        #endregion

        #region microsoft_AspNet_Identity_EntityFramework
        public static NugetPackage MicrosoftAspNetIdentityEntityFramework = new NugetPackage()
        {
            Id = "Microsoft.AspNet.Identity.EntityFramework",
            Version = "2.2.3"            
        };
    #endregion
        #region owin_cookies_authentication
        /// <summary>
        /// This preset and the two below it each carry "4.2.2".
        /// </summary>
        public static NugetPackage OwinOpenIdConnect = new NugetPackage()
        {
            Id = "Microsoft.Owin.Security.OpenIdConnect",
            Version = "4.2.2"            
        };
        #endregion
        #region owin_host_systemweb_authentication
        public static NugetPackage MicrosoftOwinHostSystemWeb = new NugetPackage()
        {
            Id = "Microsoft.Owin.Host.SystemWeb",
            Version = "4.2.2"            
        };
        #endregion

        #region owin_cookies_authentication
        public static NugetPackage OwinCookiesAuthentication = new NugetPackage()
        {
            Id = "Microsoft.Owin.Security.Cookies",
            Version = "4.2.2"            
        };
        #endregion
        
        #region aspnet_core_authentication_openidconnect
        /// <summary>
        /// First of four families with one preset per target (V80, V90, V100). Each preset is
        /// stored by reference in PackageVersionDictionary, so a change to its properties shows
        /// through the table, but assigning a new object to the field afterward does not change
        /// what the table holds.
        /// </summary>
        public static NugetPackage AspNetCoreAuthenticationOpenIdConnectV80 = new NugetPackage()
        {
            Id = "Microsoft.AspNetCore.Authentication.OpenIdConnect",
            Version = "8.0.14"            
        };
        
        public static NugetPackage AspNetCoreAuthenticationOpenIdConnectV90 = new NugetPackage()
        {
            Id = "Microsoft.AspNetCore.Authentication.OpenIdConnect",
            Version = "9.0.3"            
        };
        
        /// <summary>
        /// V80 presets use "8.0.14", V90 "9.0.3" and V100 "10.0.0" in all four families, so bumping
        /// one target means editing four fields.
        /// </summary>
        public static NugetPackage AspNetCoreAuthenticationOpenIdConnectV100 = new NugetPackage()
        {
            Id = "Microsoft.AspNetCore.Authentication.OpenIdConnect",
            Version = "10.0.0"            
        };
        #endregion
        
        #region aspnet_core_entity_framework_core
        public static NugetPackage AspNetCoreEntityFrameworkCoreV80 = new NugetPackage()
        {
            Id = "Microsoft.EntityFrameworkCore",
            Version = "8.0.14"            
        };
        
        /// <summary>
        /// For example,
        /// PackageVersionDictionary[NetCoreVersion.Net90][NugetPackageEnum.AspNetCoreEntityFrameworkCore]
        /// yields this object, whose Version is "9.0.3".
        /// </summary>
        public static NugetPackage AspNetCoreEntityFrameworkCoreV90 = new NugetPackage()
        {
            Id = "Microsoft.EntityFrameworkCore",
            Version = "9.0.3"            
        };
        
        public static NugetPackage AspNetCoreEntityFrameworkCoreV100 = new NugetPackage()
        {
            Id = "Microsoft.EntityFrameworkCore",
            Version = "10.0.0"            
        };
        #endregion
        
        
        #region aspnet_core_ef_core_identity_sqlserver
        /// <summary>
        /// Each inner table holds exactly four keys, one per family. Asking the indexer for any
        /// other NugetPackageEnum value, or for a NetCoreVersion with no entry, throws
        /// KeyNotFoundException.
        /// </summary>
        public static NugetPackage AspNetCoreEntityFrameworkCoreIdentitySqlServerV80 = new NugetPackage()
        {
            Id = "Microsoft.EntityFrameworkCore.SqlServer",
            Version = "8.0.14"            
        };
        
        public static NugetPackage AspNetCoreEntityFrameworkCoreIdentitySqlServerV90 = new NugetPackage()
        {
            Id = "Microsoft.EntityFrameworkCore.SqlServer",
            Version = "9.0.3"            
        };
        
        public static NugetPackage AspNetCoreEntityFrameworkCoreIdentitySqlServerV100 = new NugetPackage()
        {
            Id = "Microsoft.EntityFrameworkCore.SqlServer",
            Version = "10.0.0"            
        };
        #endregion
        
        #region aspnet_core_ef_core_identity
        public static NugetPackage AspNetCoreEntityFrameworkCoreIdentityV80 = new NugetPackage()
        {
            Id = "Microsoft.AspNetCore.Identity.EntityFrameworkCore",
            Version = "8.0.14"            
        };
        
        public static NugetPackage AspNetCoreEntityFrameworkCoreIdentityV90 = new NugetPackage()
        {
            Id = "Microsoft.AspNetCore.Identity.EntityFrameworkCore",
            Version = "9.0.3"            
        };
        
        /// <summary>
        /// Static initializers run top to bottom, and both lookup tables are declared after every
        /// preset they reference, so each entry gets a non-null object. Moving a table above one of
        /// these fields would store null for that entry.
        /// </summary>
        public static NugetPackage AspNetCoreEntityFrameworkCoreIdentityV100 = new NugetPackage()
        {
            Id = "Microsoft.AspNetCore.Identity.EntityFrameworkCore",
            Version = "10.0.0"            
        };
        #endregion
        
        /// <summary>
        /// Mapping of DotVVM version to the specific versions of related packages.
        /// </summary>
        public static Dictionary<string, DotvvmPackageVersions> DotvvmVersionDictionary { get; } = new Dictionary<string, DotvvmPackageVersions>
        {
            {
                "5.0",
                new DotvvmPackageVersions
                {
                    Framework = "5.0.0",
                    Bootstrap3 = "5.0.0",
                    Bootstrap4 = "5.0.0",
                    Bootstrap5 = "5.0.0",
                    BusinessPack = "5.0.0",
                    TailwindUi = "5.0.0",
                    SupportsHotReload = true
                }
            }
        };
        /// <summary>
        /// Mapping of NetCore version to the specific versions of related packages.
        /// </summary>
        public static Dictionary<NetCoreVersion, Dictionary<NugetPackageEnum, NugetPackage>> PackageVersionDictionary { get; } =
            new Dictionary<NetCoreVersion, Dictionary<NugetPackageEnum, NugetPackage>>()
            {
                {
                    NetCoreVersion.Net80, new Dictionary<NugetPackageEnum, NugetPackage>()
                    {
                        {NugetPackageEnum.AspNetCoreAuthenticationOpenIdConnect, AspNetCoreAuthenticationOpenIdConnectV80},
                        {NugetPackageEnum.AspNetCoreEntityFrameworkCore, AspNetCoreEntityFrameworkCoreV80},
                        {NugetPackageEnum.AspNetCoreEntityFrameworkCoreIdentity, AspNetCoreEntityFrameworkCoreIdentityV80},
                        {
                            NugetPackageEnum.AspNetCoreEntityFrameworkCoreIdentitySqlServer,
                            AspNetCoreEntityFrameworkCoreIdentitySqlServerV80
                        }
                    }
                },
                {
                    NetCoreVersion.Net90, new Dictionary<NugetPackageEnum, NugetPackage>()
                    {
                        {NugetPackageEnum.AspNetCoreAuthenticationOpenIdConnect, AspNetCoreAuthenticationOpenIdConnectV90},
                        {NugetPackageEnum.AspNetCoreEntityFrameworkCore, AspNetCoreEntityFrameworkCoreV90},
                        {NugetPackageEnum.AspNetCoreEntityFrameworkCoreIdentity, AspNetCoreEntityFrameworkCoreIdentityV90},
                        {
                            NugetPackageEnum.AspNetCoreEntityFrameworkCoreIdentitySqlServer,
                            AspNetCoreEntityFrameworkCoreIdentitySqlServerV90
                        }
                    }
                },
                {
                    NetCoreVersion.Net100, new Dictionary<NugetPackageEnum, NugetPackage>()
                    {
                        {NugetPackageEnum.AspNetCoreAuthenticationOpenIdConnect, AspNetCoreAuthenticationOpenIdConnectV100},
                        {NugetPackageEnum.AspNetCoreEntityFrameworkCore, AspNetCoreEntityFrameworkCoreV100},
                        {NugetPackageEnum.AspNetCoreEntityFrameworkCoreIdentity, AspNetCoreEntityFrameworkCoreIdentityV100},
                        {
                            NugetPackageEnum.AspNetCoreEntityFrameworkCoreIdentitySqlServer,
                            AspNetCoreEntityFrameworkCoreIdentitySqlServerV100
                        }
                    }
                }
            };
    }
}
