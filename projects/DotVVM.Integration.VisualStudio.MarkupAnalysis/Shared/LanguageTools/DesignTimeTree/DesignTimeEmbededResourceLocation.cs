/*
 * Describes an embedded resource only by its name, assembly and optional debug path, for semantic
 * checks in the editor; GetUrl always throws, so no URL can ever be produced from it.
 */
using DotVVM.Framework.Hosting;
using DotVVM.Framework.ResourceManagement;
using System.Reflection;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.LanguageTools.DesignTimeTree
{
    public class DesignTimeEmbededResourceLocation : IResourceLocation
    {
        public string Name { get; }

        public string AssemblyName { get; }

        public string DebugFilePath { get; }

        /// <summary>
        /// The values are stored as given and not checked against any assembly.
        /// </summary>
        public DesignTimeEmbededResourceLocation(string name, string assemblyName, string? debugFilePath = null)
        {
            this.Name = name;
            this.AssemblyName = assemblyName;
            this.DebugFilePath = debugFilePath;
        }

        public string GetUrl(IDotvvmRequestContext context, string name)
            => throw new System.NotSupportedException("This resource is only for design time semantic purposes.");
    }
}
