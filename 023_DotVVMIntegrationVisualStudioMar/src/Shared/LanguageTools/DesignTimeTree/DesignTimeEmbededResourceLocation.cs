/*
 * Locates an embedded resource by its name within an assembly, which it identifies through a
 * Roslyn IAssemblySymbol instead of a runtime assembly, for design-time semantic use only.
 */
using System;
using System.Linq.Expressions;
using DotVVM.Framework.Hosting;
using DotVVM.Framework.ResourceManagement;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.LanguageTools.DesignTimeTree
{
    public class DesignTimeEmbededResourceLocation : IResourceLocation
    {
        /// <summary>
        /// debugFilePath is optional and stays null when omitted.
        /// </summary>
        public DesignTimeEmbededResourceLocation(
            string name,
            IAssemblySymbol assembly,
            string debugFilePath = null)
        {
            Name = name;
            Assembly = assembly;
            DebugFilePath = debugFilePath;
        }

        public string Name { get; }
        public IAssemblySymbol Assembly { get; }

        public string DebugFilePath { get; }

        /// <summary>
        /// Every call throws, because no URL can be produced here; only the stored name, assembly
        /// and debug path carry information.
        /// </summary>
        public string GetUrl(IDotvvmRequestContext context, string name)
        {
            throw new NotSupportedException("This resource is only for design time semantic purposes.");
        }
    }
}
