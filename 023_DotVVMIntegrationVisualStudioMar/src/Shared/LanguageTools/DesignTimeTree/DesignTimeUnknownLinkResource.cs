/*
 * Link resource with a render position and a MIME type, and optionally a location, built only for
 * design-time semantics without a more specific resource kind.
 */
using DotVVM.Framework.Controls;
using DotVVM.Framework.Hosting;
using DotVVM.Framework.ResourceManagement;
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.LanguageTools.DesignTimeTree
{
    public class DesignTimeUnknownLinkResource : LinkResourceBase
    {
        /// <summary>
        /// This overload passes no location to the base class.
        /// </summary>
        public DesignTimeUnknownLinkResource(ResourceRenderPosition renderPosition, string mimeType)
            : base(renderPosition, mimeType)
        {
        }

        /// <summary>
        /// This overload also forwards an IResourceLocation to the base class.
        /// </summary>
        public DesignTimeUnknownLinkResource(
            ResourceRenderPosition renderPosition,
            string mimeType,
            IResourceLocation location)
            : base(renderPosition, mimeType, location)
        {
        }

        /// <summary>
        /// Every call throws NotSupportedException, so this type never turns its location into
        /// markup.
        /// </summary>
        public override void RenderLink(
            IResourceLocation location,
            IHtmlWriter writer,
            IDotvvmRequestContext context,
            string resourceName)
        {
            throw new NotSupportedException("This resource is only for design time semantic purposes.");
        }
    }
}
