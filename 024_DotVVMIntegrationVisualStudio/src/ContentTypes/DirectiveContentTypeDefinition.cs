/*
 * Exports through MEF a Visual Studio content type named DothtmlDirective, which derives from the
 * built-in projection content type, like the binding definition.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.ContentTypes
{
    public class DirectiveContentTypeDefinition
    {
        public const string ContentType = "DothtmlDirective";

        [Export(typeof(ContentTypeDefinition))]
        [Name(ContentType)]
        [BaseDefinition("projection")]
        public ContentTypeDefinition DothtmlDirectiveContentType { get; set; }
    }
}
