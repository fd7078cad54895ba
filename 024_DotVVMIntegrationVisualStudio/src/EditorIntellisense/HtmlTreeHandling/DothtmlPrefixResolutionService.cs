/*
 * Supplies the HTML editor with namespace information for prefixed elements in dothtml buffers.
 * Each prefix resolves to a schema URI made of a fixed base followed by the UniqueName of the
 * project that contains the file. DotvvmSchemaManager in DothtmlSchemaInjecter recognizes URIs
 * with that base and answers them with a DothtmlSchema.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.Html.Core.Tree.Prefix;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.Web.Editor.Text;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.ExtensionMethods;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling
{
    internal class DothtmlPrefixResolutionService : IHtmlPrefixResolutionService
    {
        private IProjectSystemService projectSystemService;

        [ImportingConstructor]
        public DothtmlPrefixResolutionService(IProjectSystemService projectSystemServ)
        {
            projectSystemService = projectSystemServ;
        }
        /// <summary>
        /// Returns one PrefixInfo only when three things hold: the tree's text exposes a snapshot,
        /// the buffer's content type is dothtml, and the element has a prefix. Every other element
        /// gets an empty sequence.
        /// </summary>
        public IEnumerable<PrefixInfo> GetPrefixInfos(ElementNode element)
        {
            var textBufferAccessor = element.Root.Tree.Text as ITextSnapshotProvider;
            if (textBufferAccessor != null && textBufferAccessor.Snapshot.TextBuffer.ContentType.IsOfType("dothtml") && element.HasPrefix())
            {
                // The project is found from the snapshot's text buffer, and its UniqueName is
                // appended to the base URI, so files in different projects map the same prefix to
                // different schema URIs.
                var project = projectSystemService.GetContainingFileProject(textBufferAccessor.Snapshot.TextBuffer);
                return new[]
                {
                    new PrefixInfo(element.Prefix, "http://dotvvm.com/dothtmlschema/"+ project.UniqueName)
                };
            }
            return Enumerable.Empty<PrefixInfo>();
        }
    }
}
