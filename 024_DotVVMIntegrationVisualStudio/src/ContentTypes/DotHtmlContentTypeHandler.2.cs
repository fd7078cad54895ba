/*
 * Creates, for the "dothtml" content type, a new DothtmlContentTypeHandler on each request. Every
 * handler shares the processed-files cache that MEF imports into the provider.
 * AdditionalSepparatorInfo is a plain holder for a left and a right separator string.
 */
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.ContentTypes;
using Microsoft.Html.Core.Artifacts;
using Microsoft.Html.Editor.ContentType.Def;
using Microsoft.Html.Editor.Tree;
using Microsoft.VisualStudio.Utilities;
using Microsoft.Web.Core.Text;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using Microsoft.Html.Core.Parser.Def;

namespace DotVVM.Integration.VisualStudio.ContentTypes
{
    [Export(typeof(IContentTypeHandlerProvider))]
    [ContentType("dothtml")]
    public class DothtmlContentTypeHandlerProvider : IContentTypeHandlerProvider
    {
        /// <summary>
        /// Filled by MEF composition, so it is set before GetContentTypeHandler passes it to a
        /// handler.
        /// </summary>
        [Import]
        public IProcessedFilesCache ProcessedFileCache { get; set; }

        public IContentTypeHandler GetContentTypeHandler()
        {
            return new DothtmlContentTypeHandler(ProcessedFileCache);
        }
    }

    internal class AdditionalSepparatorInfo : ISensitiveFragmentSeparatorsInfo
    {
        public string LeftSeparator { get; set; }

        public string RightSeparator { get; set; }
    }
}
