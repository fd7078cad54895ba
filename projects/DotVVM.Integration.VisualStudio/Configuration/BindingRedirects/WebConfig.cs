/*
 * XmlSerializer model of a .NET configuration file with appSettings, system.web, system.webServer
 * and runtime sections. The shown code fills only runtime/assemblyBinding with dependentAssembly
 * entries for binding redirects. Sections left null are omitted from the serialized XML. Every
 * attribute is a string, so values such as "true" or version numbers are written exactly as given.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace DotVVM.Integration.VisualStudio.Configuration.BindingRedirects
{
    /// <summary>
    /// XmlRoot names apply only when a type is the root being serialized; nested uses take their
    /// name from the XmlElement on the owning property.
    /// </summary>
    [XmlRoot(ElementName = "add")]
    public class Add
    {
        [XmlAttribute(AttributeName = "key")]
        public string Key { get; set; }
        [XmlAttribute(AttributeName = "value")]
        public string Value { get; set; }
    }

    [XmlRoot(ElementName = "appSettings")]
    public class AppSettings
    {
        /// <summary>
        /// A single Add, so at most one add element is written under appSettings.
        /// </summary>
        [XmlElement(ElementName = "add")]
        public Add Add { get; set; }
    }

    [XmlRoot(ElementName = "compilation")]
    public class Compilation
    {
        [XmlAttribute(AttributeName = "debug")]
        public string Debug { get; set; }
        [XmlAttribute(AttributeName = "targetFramework")]
        public string TargetFramework { get; set; }
    }

    [XmlRoot(ElementName = "httpRuntime")]
    public class HttpRuntime
    {
        [XmlAttribute(AttributeName = "targetFramework")]
        public string TargetFramework { get; set; }
    }

    [XmlRoot(ElementName = "system.web")]
    public class SystemWeb
    {
        [XmlElement(ElementName = "compilation")]
        public Compilation Compilation { get; set; }
        [XmlElement(ElementName = "httpRuntime")]
        public HttpRuntime HttpRuntime { get; set; }
    }

    [XmlRoot(ElementName = "modules")]
    public class Modules
    {
        [XmlAttribute(AttributeName = "runAllManagedModulesForAllRequests")]
        public string RunAllManagedModulesForAllRequests { get; set; }
    }

    [XmlRoot(ElementName = "validation")]
    public class Validation
    {
        [XmlAttribute(AttributeName = "validateIntegratedModeConfiguration")]
        public string ValidateIntegratedModeConfiguration { get; set; }
    }

    [XmlRoot(ElementName = "system.webServer")]
    public class SystemWebServer
    {
        [XmlElement(ElementName = "modules")]
        public Modules Modules { get; set; }
        [XmlElement(ElementName = "validation")]
        public Validation Validation { get; set; }
    }

    /// <summary>
    /// The binding elements use urn:schemas-microsoft-com:asm.v1, the namespace the .NET runtime
    /// schema defines for assemblyBinding and its children.
    /// </summary>
    [XmlRoot(ElementName = "assemblyIdentity", Namespace = "urn:schemas-microsoft-com:asm.v1")]
    public class AssemblyIdentity
    {
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }
        /// <summary>
        /// Null attributes such as an unset culture or public key token are not written.
        /// </summary>
        [XmlAttribute(AttributeName = "publicKeyToken")]
        public string PublicKeyToken { get; set; }
        [XmlAttribute(AttributeName = "culture")]
        public string Culture { get; set; }
    }

    [XmlRoot(ElementName = "bindingRedirect", Namespace = "urn:schemas-microsoft-com:asm.v1")]
    public class BindingRedirect
    {
        [XmlAttribute(AttributeName = "oldVersion")]
        public string OldVersion { get; set; }
        [XmlAttribute(AttributeName = "newVersion")]
        public string NewVersion { get; set; }
    }

    [XmlRoot(ElementName = "dependentAssembly", Namespace = "urn:schemas-microsoft-com:asm.v1")]
    public class DependentAssembly
    {
        [XmlElement(ElementName = "assemblyIdentity", Namespace = "urn:schemas-microsoft-com:asm.v1")]
        public AssemblyIdentity AssemblyIdentity { get; set; }
        [XmlElement(ElementName = "bindingRedirect", Namespace = "urn:schemas-microsoft-com:asm.v1")]
        public BindingRedirect BindingRedirect { get; set; }
    }

    [XmlRoot(ElementName = "assemblyBinding", Namespace = "urn:schemas-microsoft-com:asm.v1")]
    public class AssemblyBinding
    {
        /// <summary>
        /// A list marked with XmlElement serializes as sibling dependentAssembly elements directly
        /// under assemblyBinding, with no wrapper element; an empty list writes none.
        /// </summary>
        [XmlElement(ElementName = "dependentAssembly", Namespace = "urn:schemas-microsoft-com:asm.v1")]
        public List<DependentAssembly> DependentAssemblies { get; set; }
        /// <summary>
        /// Not set by the shown code; left null, it is not written.
        /// </summary>
        [XmlAttribute(AttributeName = "xmlns")]
        public string Xmlns { get; set; }
    }

    [XmlRoot(ElementName = "runtime")]
    public class Runtime
    {
        /// <summary>
        /// The namespace is repeated here because, for a nested type, the property's XmlElement
        /// decides the element's name and namespace.
        /// </summary>
        [XmlElement(ElementName = "assemblyBinding", Namespace = "urn:schemas-microsoft-com:asm.v1")]
        public AssemblyBinding AssemblyBinding {get; set; }
    }

    /// <summary>
    /// The type passed to XmlSerializer; its XmlRoot produces the top-level configuration element.
    /// </summary>
    [XmlRoot(ElementName = "configuration")]
    public class AppConfigConfiguration
    {
        [XmlElement(ElementName = "appSettings")]
        public AppSettings AppSettings { get; set; }
        [XmlElement(ElementName = "system.web")]
        public SystemWeb SystemWeb { get; set; }
        [XmlElement(ElementName = "system.webServer")]
        public SystemWebServer SystemWebServer { get; set; }
        [XmlElement(ElementName = "runtime")]
        public Runtime Runtime { get; set; }
    }
}
