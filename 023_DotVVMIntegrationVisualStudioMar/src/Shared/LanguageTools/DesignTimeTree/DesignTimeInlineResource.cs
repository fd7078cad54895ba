/*
 * Inline resource that holds raw code text and uses the body render position, used only for
 * design-time semantic analysis.
 */
using System;
using DotVVM.Framework.Controls;
using DotVVM.Framework.Hosting;
using DotVVM.Framework.ResourceManagement;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.LanguageTools.DesignTimeTree
{
    public class DesignTimeInlineResource : ResourceBase
    {
        public DesignTimeInlineResource(string code) : base(ResourceRenderPosition.Body)
        {
            Code = code;
        }

        public string Code { get; }

        /// <summary>
        /// Rendering always throws, so the content can be reached only through Code.
        /// </summary>
        public override void Render(IHtmlWriter writer, IDotvvmRequestContext context, string resourceName)
        {
            throw new NotSupportedException("This resource is only for design time semantic purposes.");
        }
    }
}
