// Stand-in for DotVVM.Framework, written from this project's calls only.
using System;
using System.Collections.Generic;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.ResourceManagement;
using DotVVM.Framework.Routing;

namespace DotVVM.Framework.Configuration
{
    /// <summary>The configuration of a web application: markup (controls, imports), resources, routes and flags.</summary>
    public sealed class DotvvmConfiguration
    {
        private DotvvmConfiguration()
        {
        }

        public string ApplicationPhysicalPath { get; set; }
        public DotvvmMarkupConfiguration Markup { get; } = new DotvvmMarkupConfiguration();
        public DotvvmResourceRepository Resources { get; } = new DotvvmResourceRepository();
        public DotvvmRouteTable RouteTable { get; } = new DotvvmRouteTable();
        public DotvvmRuntimeConfiguration Runtime { get; } = new DotvvmRuntimeConfiguration();
        public DotvvmSecurityConfiguration Security { get; } = new DotvvmSecurityConfiguration();
        public DotvvmExperimentalFeaturesConfiguration ExperimentalFeatures { get; } = new DotvvmExperimentalFeaturesConfiguration();
        public bool Debug { get; set; }
        public string DefaultCulture { get; set; }
        public bool ClientSideValidation { get; set; }
        public IList<string> CompiledViewsAssemblies { get; set; } = new List<string>();

        /// <summary>A configuration with the built-in controls registered under the "dot" prefix.</summary>
        public static DotvvmConfiguration CreateDefault(Action<object> registerServices = null)
        {
            var configuration = new DotvvmConfiguration();
            configuration.Markup.Controls.Add(new DotvvmControlConfiguration
            {
                TagPrefix = "dot",
                Namespace = "DotVVM.Framework.Controls",
                Assembly = "DotVVM.Framework"
            });
            return configuration;
        }
    }

    public class DotvvmMarkupConfiguration
    {
        public IList<DotvvmControlConfiguration> Controls { get; } = new List<DotvvmControlConfiguration>();
        public IList<string> Assemblies { get; } = new List<string>();
        public IDictionary<string, string> DefaultDirectives { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public IList<NamespaceImport> ImportedNamespaces { get; } = new List<NamespaceImport>();
        public IList<BindingExtensionParameter> DefaultExtensionParameters { get; } = new List<BindingExtensionParameter>();

        /// <summary>Registers a markup control under a tag prefix and name (the package writes this call for an extracted control).</summary>
        public void AddMarkupControl(string tagPrefix, string tagName, string src)
            => Controls.Add(new DotvvmControlConfiguration { TagPrefix = tagPrefix, TagName = tagName, Src = src });
    }

    /// <summary>
    /// A control registration: a markup control (TagPrefix + TagName + Src) or all code controls of a namespace
    /// (TagPrefix + Namespace + Assembly, TagName null).
    /// </summary>
    public class DotvvmControlConfiguration
    {
        public string TagPrefix { get; set; }
        public string TagName { get; set; }
        public string Namespace { get; set; }
        public string Assembly { get; set; }
        public string Src { get; set; }

        /// <summary>Whether the rule covers the tag: same prefix, and the same name unless the rule registers a whole namespace.</summary>
        public bool IsMatch(string tagPrefix, string tagName)
            => string.Equals(TagPrefix, tagPrefix, StringComparison.OrdinalIgnoreCase)
               && (TagName == null || string.Equals(TagName, tagName, StringComparison.OrdinalIgnoreCase));
    }

    public class DotvvmRuntimeConfiguration
    {
    }

    public class DotvvmSecurityConfiguration
    {
        public string SessionIdCookieName { get; set; }
        public DotvvmFeatureFlag FrameOptionsSameOrigin { get; } = new DotvvmFeatureFlag();
        public DotvvmFeatureFlag FrameOptionsCrossOrigin { get; } = new DotvvmFeatureFlag();
        public DotvvmFeatureFlag XssProtectionHeader { get; } = new DotvvmFeatureFlag();
        public DotvvmFeatureFlag ContentTypeOptionsHeader { get; } = new DotvvmFeatureFlag();
        public DotvvmFeatureFlag VerifySecFetchForCommands { get; } = new DotvvmFeatureFlag();
        public DotvvmFeatureFlag RequireSecFetchHeaders { get; } = new DotvvmFeatureFlag();
    }

    public class DotvvmExperimentalFeaturesConfiguration
    {
        public DotvvmFeatureFlag LazyCsrfToken { get; } = new DotvvmFeatureFlag();
        public DotvvmFeatureFlag ServerSideViewModelCache { get; } = new DotvvmFeatureFlag();
        public DotvvmGlobalFeatureFlag ExplicitAssemblyLoading { get; } = new DotvvmGlobalFeatureFlag();
    }

    /// <summary>A feature switched on globally or for some routes.</summary>
    public class DotvvmFeatureFlag
    {
        public bool Enabled { get; set; }
        public ISet<string> IncludedRoutes { get; set; } = new HashSet<string>();
        public ISet<string> ExcludedRoutes { get; set; } = new HashSet<string>();
    }

    public class DotvvmGlobalFeatureFlag
    {
        public bool Enabled { get; set; }
    }

    /// <summary>Startup class of a web application (looked up by name in the user's project; the compiler runs it).</summary>
    public interface IDotvvmStartup
    {
        void Configure(DotvvmConfiguration config, string applicationPath);
    }

    public static class RestApiRegistrationHelpers
    {
        /// <summary>The extension parameter of a registered REST API client.</summary>
        public class ApiExtensionParameter : BindingExtensionParameter
        {
            public ApiExtensionParameter(string identifier, ITypeDescriptor type) : base(identifier, type, true)
            {
            }

            public override System.Linq.Expressions.Expression GetServerEquivalent(System.Linq.Expressions.Expression controlParameter) => throw new NotSupportedException();
            public override Compilation.Javascript.Ast.JsExpression GetJsTranslation(Compilation.Javascript.Ast.JsExpression dataContext) => throw new NotSupportedException();
        }
    }
}
