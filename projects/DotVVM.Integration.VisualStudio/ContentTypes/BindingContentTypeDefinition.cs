/*
 * Registers with MEF an editor content type named "DothtmlBinding" that derives from the
 * "projection" base type.
 */
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.ContentTypes
{
    public class BindingContentTypeDefinition
    {
        public const string ContentType = "DothtmlBinding";

        [Export(typeof(Microsoft.VisualStudio.Utilities.ContentTypeDefinition))]
        [Name(ContentType)]
        [BaseDefinition("projection")]
        public ContentTypeDefinition DothtmlBindingContentType { get; set; }
    }
}
