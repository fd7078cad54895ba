/*
 * Generates projection buffer text for one artifact type. It joins the inner text of each matching
 * code artifact, wrapping each between the base's external-source markers and framing the whole
 * with the base header and footer. For each artifact it records a mapping from its document
 * position to its position in the generated text. Thread ownership of the projection buffer is
 * taken once, on the call that creates the buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Html.Artifacts;
using Microsoft.WebTools.Languages.Html.Editor;
using Microsoft.WebTools.Languages.Html.Editor.ContainedLanguage.Common;
using Microsoft.WebTools.Languages.Html.Editor.ContainedLanguage.Generators;
using Microsoft.WebTools.Languages.Html.Editor.Projection;
using Microsoft.WebTools.Languages.Html.Editor.Tree;

namespace DotVVM.Integration.VisualStudio.ContainedLanguage
{
    /// <summary>
    /// TArtifact only needs to be a class because it is used as a type test against the tree's
    /// artifacts.
    /// </summary>
    public class DotvvmBufferGenerator <TArtifact>: ArtifactBasedBufferGenerator where TArtifact : class
    {
        private int lastVersion;

        public DotvvmBufferGenerator(HtmlEditorTree editorTree, LanguageBlockCollection languageBlocks, IContentType contentType) : base(editorTree, languageBlocks, contentType)
        {
        }

        public DotvvmBufferGenerator(HtmlEditorTree editorTree1, HtmlEditorTree editorTree, LanguageBlockCollection languageBlocks) : base(editorTree, languageBlocks)
        {
        }

        protected override bool EnsureProjectionBuffer()
        {
            // make sure the projection buffer is initialized before we try to update from a secondary thread
            var wasCreated = ProjectionBuffer == null;
            // wasCreated is read before the base call, so it is true only when this call is the
            // one that creates the buffer. The current thread then takes ownership of that buffer.
            if (base.EnsureProjectionBuffer())
            {
                if (wasCreated)
                {
                    ProjectionBuffer.IProjectionBuffer.TakeThreadOwnership();
                }

                return true;
            }
            return false;
        }

        

        protected override void RegenerateBuffer()
        {
            // Nothing is generated when the projection buffer cannot be ensured or the tree has no
            // snapshot.
            if (!EnsureProjectionBuffer())
            {
                return;
            }

            var sb = new StringBuilder();
            var projectionMappings = new List<ProjectionMapping>();
            var snapshot = EditorTree.TextSnapshot;
            if (snapshot == null)
            {
                return;
            }
            lastVersion = snapshot.Version.VersionNumber;

            AppendHeader(sb);

            
            // ToList copies the filtered artifacts before the loop, so the loop walks a fixed
            // list.
            foreach (var artifact in EditorTree.RootNode.Tree.ArtifactCollection.Where(a => a is TArtifact).ToList())
            {
                // With a snapshot length of 100, an artifact from 95 to 101 is skipped, while one
                // ending at 100 is kept. Only code artifacts are projected.
                if (artifact.Start < snapshot.Length && artifact.End <= snapshot.Length
                                                     && artifact.TreatAs == ArtifactTreatAs.Code)
                {
                    
                    var innerRange = artifact.InnerRange;

                    sb.Append(BeginExternalSource);

                    // The offset is taken after the begin marker, so the mapping points at the
                    // artifact text itself rather than at the marker.
                    var mappingSourceStart = sb.Length;
                    sb.Append(snapshot.GetText(innerRange.Start, innerRange.Length));

                    sb.Append(EndExternalSource);

                    // Pairs the artifact's document start with its offset in the generated text,
                    // over the inner length. For example, inner text at 40 with length 12, written
                    // after 30 generated characters, pairs 40 with 30 for 12 characters.
                    var projectionMapping = new ProjectionMapping(innerRange.Start, mappingSourceStart, innerRange.Length,
                        AdditionalContentInclusion.Left);
                    projectionMappings.Add(projectionMapping);
                }
            }

            AppendFooter(sb);

            // While an edit of the projection buffer is in progress, the built text is dropped
            // instead of being set, even though lastVersion has already been updated.
            if (ProjectionBuffer.IProjectionBuffer.EditInProgress)
            {
                return;
            }

            ProjectionBuffer.SetTextAndMappings(sb.ToString(), projectionMappings.ToArray());
        }
    }
}
