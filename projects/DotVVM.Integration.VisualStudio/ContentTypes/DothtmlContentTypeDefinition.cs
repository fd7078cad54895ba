using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.ContentTypes
{
    /// <summary>
    /// The "dothtml" content type that the editor parts of the package are declared for, based on the
    /// HTML editor's "htmlx", and the file extensions of DotVVM markup (pages, master pages, controls) mapped to it.
    /// </summary>
    public class DothtmlContentTypeDefinition
    {
        public const string ContentType = "dothtml";

        [Export(typeof(ContentTypeDefinition))]
        [Name(ContentType)]
        [BaseDefinition("htmlx")]
        public ContentTypeDefinition DothtmlContentType { get; set; }

        [Export(typeof(FileExtensionToContentTypeDefinition))]
        [ContentType(ContentType)]
        [FileExtension(".dothtml")]
        public FileExtensionToContentTypeDefinition DothtmlFileExtension { get; set; }

        [Export(typeof(FileExtensionToContentTypeDefinition))]
        [ContentType(ContentType)]
        [FileExtension(".dotmaster")]
        public FileExtensionToContentTypeDefinition DotmasterFileExtension { get; set; }

        [Export(typeof(FileExtensionToContentTypeDefinition))]
        [ContentType(ContentType)]
        [FileExtension(".dotcontrol")]
        public FileExtensionToContentTypeDefinition DotcontrolFileExtension { get; set; }
    }
}
