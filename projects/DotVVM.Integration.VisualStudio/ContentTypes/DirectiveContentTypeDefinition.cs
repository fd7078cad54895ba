/*
 * Registers with MEF an editor content type named "DothtmlDirective" that derives from the
 * "projection" base type.
 */
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.ContentTypes
{
    public class DirectiveContentTypeDefinition
    {
        public const string ContentType = "DothtmlDirective";

        [Export(typeof(Microsoft.VisualStudio.Utilities.ContentTypeDefinition))]
        [Name(ContentType)]
        [BaseDefinition("projection")]
        public ContentTypeDefinition DothtmlDirectiveContentType { get; set; }
    }
}
