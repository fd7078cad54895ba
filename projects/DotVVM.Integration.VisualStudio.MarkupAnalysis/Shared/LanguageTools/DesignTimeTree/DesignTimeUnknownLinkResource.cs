/*
 * Stands for a link resource whose concrete kind is not known at design time, keeping only its
 * render position, MIME type and, optionally, its location. RenderLink always throws
 * NotSupportedException.
 */
using DotVVM.Framework.Controls;
using DotVVM.Framework.Hosting;
using DotVVM.Framework.ResourceManagement;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.LanguageTools.DesignTimeTree
{
    public class DesignTimeUnknownLinkResource : LinkResourceBase
    {
        public DesignTimeUnknownLinkResource(ResourceRenderPosition renderPosition, string mimeType)
            : base(renderPosition, mimeType)
        {
        }

        public DesignTimeUnknownLinkResource(ResourceRenderPosition renderPosition, string mimeType, IResourceLocation location)
            : base(renderPosition, mimeType, location)
        {
        }

        /// <summary>
        /// Rendering is never valid here, whatever location or writer is passed in.
        /// </summary>
        public override void RenderLink(IResourceLocation location, IHtmlWriter writer, IDotvvmRequestContext context, string resourceName)
                => throw new System.NotSupportedException("This resource is only for design time semantic purposes.");
    }
}
