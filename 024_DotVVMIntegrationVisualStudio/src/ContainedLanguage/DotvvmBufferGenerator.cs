/*
 * Builds the projection buffer text for one artifact type: a header, then the inner text of each
 * in-range code artifact between external-source markers, then a footer. Every copied span gets a
 * mapping back to its place in the document. Regeneration is skipped when the tree has no snapshot
 * or when that snapshot version was already handled. The buffer is left untouched while an edit to
 * it is in progress. The first time the projection buffer exists, this generator takes thread
 * ownership of it.
 */
using DotVVM.Integration.VisualStudio.ContentTypes;
using Microsoft.Html.Core.Artifacts;
using Microsoft.Html.Editor.ContainedLanguage.Common;
using Microsoft.Html.Editor.ContainedLanguage.Generators;
using Microsoft.Html.Editor.Projection;
using Microsoft.Html.Editor.Tree;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DotVVM.Integration.VisualStudio.ContainedLanguage
{
    public class DotvvmBufferGenerator<TArtifact> : ArtifactBasedBufferGenerator where TArtifact : class
    {
        /// <summary>
        /// Version of the last snapshot that was regenerated. -1 matches no snapshot version, so
        /// the first snapshot always gets through.
        /// </summary>
        int lastVersion = -1;
        public DotvvmBufferGenerator(HtmlEditorTree editorTree, LanguageBlockCollection languageBlocks, IContentType contentType) :
            base(editorTree, languageBlocks, contentType)
        {
        }

        public DotvvmBufferGenerator(HtmlEditorTree editorTree, LanguageBlockCollection languageBlocks) :
            base(editorTree, languageBlocks)
        {
        }

        protected override bool EnsureProjectionBuffer()
        {
            // Recorded before the base call so that thread ownership is taken only on the call
            // that first creates the projection buffer, not on every call.
            bool hadProjBuffer = ProjectionBuffer != null;
            if (!base.EnsureProjectionBuffer())
            {
                return false;
            }

            if (!hadProjBuffer)
            {
                ProjectionBuffer.IProjectionBuffer.TakeThreadOwnership();
            }
            return true;
        }

        protected override void RegenerateBuffer()
        {
            if (!EnsureProjectionBuffer())
            {
                return;
            }

            StringBuilder bufferContent = new StringBuilder();
            List<ProjectionMapping> mappings = new List<ProjectionMapping>();

            IEnumerable<IArtifact> artifacts = from a in base.EditorTree.RootNode.Tree.ArtifactCollection
                                               where a is TArtifact
                                               select a;

            ITextSnapshot snapshot = base.EditorTree.TextSnapshot;

            if (snapshot == null || snapshot.Version.VersionNumber == this.lastVersion) {
                return;
            }
            this.lastVersion = snapshot.Version.VersionNumber;

            AppendHeader(bufferContent);

            foreach (IArtifact artifact in artifacts) {

                // Artifacts that reach past the snapshot's end are skipped, so GetText never reads
                // beyond the text.
                if ((artifact.Start < snapshot.Length) &&
                    (artifact.End <= snapshot.Length) &&
                    (artifact.TreatAs == ArtifactTreatAs.Code))  {
                    //classification code
                    
                    var textRange = artifact.InnerRange;

                    bufferContent.Append(BeginExternalSource);
                    // projectionStart is taken after the begin marker, so the mapping points at
                    // the copied text itself. For example, if the buffer holds 40 characters here
                    // and the inner range starts at 100 with length 12, document 100..112 maps to
                    // projection 40..52.
                    int projectionStart = bufferContent.Length;
                    bufferContent.Append(snapshot.GetText(textRange.Start, textRange.Length));

                    bufferContent.Append(EndExternalSource);
                    ProjectionMapping item = new ProjectionMapping(textRange.Start, projectionStart, textRange.Length, AdditionalContentInclusion.Leading);
                    mappings.Add(item);
                }
            }

            AppendFooter(bufferContent);

            //any place in which the actual HTML document tree is edited for any reason (inserting/removing line-feeds,
            //closing tags, etc) could fire the async TextBufferChanged event; which we don't want to handle. This is
            //because the pages refresh will have better content.
            if (ProjectionBuffer.IProjectionBuffer.EditInProgress) {
                return;
            }
            base.ProjectionBuffer.SetTextAndMappings(bufferContent.ToString(), mappings.ToArray());
        }
    }
}
