/*
 * Holds an inline resource's code for design-time analysis, placed at the body render position;
 * Render always throws, because the resource is never written out.
 */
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
        public override void Render(IHtmlWriter writer, IDotvvmRequestContext context, string resourceName)
            => throw new System.NotSupportedException("This resource is only for design time semantic purposes.");
    }
}
