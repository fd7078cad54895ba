/*
 * Locates an embedded resource by its name and the name string of its assembly, used only for
 * design-time semantics.
 */
using DotVVM.Framework.Hosting;
using DotVVM.Framework.ResourceManagement;
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.LanguageTools.DesignTimeTree
{
    public class DesignTimeErrorEmbededResourceLocation : IResourceLocation
    {
        public DesignTimeErrorEmbededResourceLocation(
            string name,
            string assemblyName,
            string debugFilePath = null)
        {
            Name = name;
            AssemblyName = assemblyName;
            DebugFilePath = debugFilePath;
        }

        public string Name { get; }
        /// <summary>
        /// AssemblyName is the only property here with a public setter, so it can be changed after
        /// construction while the name and debug path cannot.
        /// </summary>
        public string AssemblyName { set; get; }

        public string DebugFilePath { get; }

        /// <summary>
        /// Every call throws NotSupportedException; no URL exists at design time.
        /// </summary>
        public string GetUrl(IDotvvmRequestContext context, string name)
        {
            throw new NotSupportedException("This resource is only for design time semantic purposes.");
        }
    }
}
