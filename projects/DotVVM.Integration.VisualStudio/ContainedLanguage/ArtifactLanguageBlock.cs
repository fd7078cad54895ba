/*
 * Wraps a parsed artifact of the chosen artifact type as a language block, so the HTML editor can
 * treat that artifact's range as an embedded-language region.
 */
using Microsoft.WebTools.Languages.Html.Artifacts;
using Microsoft.WebTools.Languages.Html.Editor.ContainedLanguage.Common;

namespace DotVVM.Integration.VisualStudio.ContainedLanguage
{
    public class ArtifactLanguageBlock<TArtifact> : LanguageBlock where TArtifact : Artifact
    {
        private readonly TArtifact sourceArtifact;
        public ArtifactLanguageBlock(TArtifact artefact) : base(artefact)
        {
            this.sourceArtifact = artefact;
        }
    }
}
