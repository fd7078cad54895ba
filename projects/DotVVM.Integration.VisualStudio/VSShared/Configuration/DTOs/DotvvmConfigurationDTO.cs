using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.VSShared.Configuration.DTOs
{
    /// <summary>
    /// Shape of the exported configuration JSON; each section is mapped onto the framework
    /// configuration on its own.
    /// </summary>
    public class DotvvmConfigurationDTO
    {
        public string ApplicationPhysicalPath { get; set; }

        /// <summary>
        /// Markup and the other sections have no default, so a DTO missing a section holds null
        /// there.
        /// </summary>
        public DotvvmMarkupConfigurationDTO Markup { get; set; }

        /// <summary>
        /// Keyed by string; an exported table without routes may leave this null, since it has no
        /// default.
        /// </summary>
        public Dictionary<string, RouteBaseDTO> RouteTable { get; set; }

        public ResourceRepositoryDTO Resources { get; set; }

        public DotvvmSecurityConfigurationDTO Security { get; set; }

        public DotvvmRuntimeConfigurationDTO Runtime { get; set; }

        public DotvvmExperimentalFeaturesConfigurationDTO ExperimentalFeatures { get; set; }

        public string DefaultCulture { get; set; }

        public bool ClientSideValidation { get; set; }

        public bool Debug { get; set; }

        /// <summary>
        /// No default, so this can be null when the export has no value.
        /// </summary>
        public IList<string> CompiledViewsAssemblies { get; set; }
    }

    public class DotvvmMarkupConfigurationDTO
    {
        /// <summary>
        /// These collections start empty, so a DTO built without them never holds null here unless
        /// null is assigned.
        /// </summary>
        public List<DotvvmControlConfigurationDTO> Controls { get; set; } = new List<DotvvmControlConfigurationDTO>();

        public List<string> Assemblies { get; set; } = new List<string>();

        public Dictionary<string, string> DefaultDirectives { get; set; } = new Dictionary<string, string>();

        public List<NamespaceImportDTO> ImportedNamespaces { get; set; } = new List<NamespaceImportDTO>();

        public List<BindingExtensionParameterDTO> DefaultExtensionParameters { get; set; } = new List<BindingExtensionParameterDTO>();
    }

    public class DotvvmControlConfigurationDTO
    {
        public string TagPrefix { get; set; }

        public string TagName { get; set; }

        public string Namespace { get; set; }

        public string Assembly { get; set; }

        public string Src { get; set; }
    }

    public class NamespaceImportDTO
    {
        public string Namespace { get; set; }

        public string Alias { get; set; }
    }

    public class BindingExtensionParameterDTO
    {
        public string Identifier { get; set; }

        public TypeNameDTO ParameterType { get; set; }

        public bool Inherit { get; set; }
    }

    /// <summary>
    /// A type named by namespace and name, resolved against the project's compilation.
    /// </summary>
    public class TypeNameDTO
    {
        public string Namespace { get; set; }

        public string Name { get; set; }
    }

    public class RouteBaseDTO
    {
        public string Url { get; set; }

        public string VirtualPath { get; set; }
    }

    public class DotvvmSecurityConfigurationDTO
    {
        public string SessionIdCookieName { get; set; }

        public DotvvmFeatureFlagDTO FrameOptionsSameOrigin { get; set; }

        public DotvvmFeatureFlagDTO FrameOptionsCrossOrigin { get; set; }

        public DotvvmFeatureFlagDTO XssProtectionHeader { get; set; }

        public DotvvmFeatureFlagDTO ContentTypeOptionsHeader { get; set; }

        public DotvvmFeatureFlagDTO VerifySecFetchForCommands { get; set; }

        public DotvvmFeatureFlagDTO RequireSecFetchHeaders { get; set; }
    }

    /// <summary>
    /// This section has no members, so nothing of the runtime configuration is carried over.
    /// </summary>
    public class DotvvmRuntimeConfigurationDTO
    {
    }

    public class DotvvmExperimentalFeaturesConfigurationDTO
    {
        public DotvvmFeatureFlagDTO LazyCsrfToken { get; set; }

        public DotvvmFeatureFlagDTO ServerSideViewModelCache { get; set; }

        /// <summary>
        /// A global flag has only Enabled; unlike the other flags it cannot be limited to routes.
        /// </summary>
        public DotvvmGlobalFeatureFlagDTO ExplicitAssemblyLoading { get; set; }
    }

    public class DotvvmFeatureFlagDTO
    {
        public bool Enabled { get; set; }

        /// <summary>
        /// Both route lists start as empty arrays rather than null.
        /// </summary>
        public string[] IncludedRoutes { get; set; } = new string[0];

        public string[] ExcludedRoutes { get; set; } = new string[0];
    }

    public class DotvvmGlobalFeatureFlagDTO
    {
        public bool Enabled { get; set; }
    }
}
