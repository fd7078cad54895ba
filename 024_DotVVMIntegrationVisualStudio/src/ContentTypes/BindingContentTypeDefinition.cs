/*
 * Exports through MEF a Visual Studio content type named DothtmlBinding, which derives from the
 * built-in projection content type.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.ContentTypes
{
    public class BindingContentTypeDefinition
    {
        public const string ContentType = "DothtmlBinding";

        [Export(typeof(ContentTypeDefinition))]
        [Name(ContentType)]
        [BaseDefinition("projection")]
        public ContentTypeDefinition DothtmlBindingContentType { get; set; }
    }
}
