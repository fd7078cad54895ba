/*
 * Supplies the editor command handler for one embedded language block, picking it by the concrete
 * type of the artifact the block was built from.
 */
using System;
using System.Linq;
using DotVVM.Integration.VisualStudio.ContentTypes;
using DotVVM.Integration.VisualStudio.EditorCommands.LanguageBlocks;
using DotVVM.Integration.VisualStudio.Logging;
using Microsoft.Html.Core.Artifacts;
using Microsoft.Html.Editor.ContainedLanguage.Common;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.Web.Editor;

namespace DotVVM.Integration.VisualStudio.ContainedLanguage
{
    public class ArtifactLanguageBlock<TArtifact> : LanguageBlock where TArtifact : Artifact
    {
        private TArtifact sourceArtifact;

        public ArtifactLanguageBlock(TArtifact artefact) : base(artefact)
        {
            this.sourceArtifact = artefact;
        }

        /// <summary>
        /// Views without the "EDITABLE" role, including views with no roles at all since All is
        /// true on an empty set, get the base target. Editable views get the binding or directive
        /// handler, and any other artifact type throws NotSupportedException.
        /// </summary>
        public override ICommandTarget GetCommandTarget(ITextView textView)
        {
            if (textView.Roles.All(r => r != "EDITABLE")) {
                return base.GetCommandTarget(textView);
            }

            if (sourceArtifact is BindingArtifact) {
                return new BindingBlockCommandHandler(textView);
            }
            if (sourceArtifact is DirectiveArtifact) {
                return new DirectiveBlockCommandHandler(textView);
            }
            throw new NotSupportedException($"Unsupported artifact type: {sourceArtifact.ToString()}");
        }
    }
}
