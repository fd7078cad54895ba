/*
 * Artifact collection for dothtml documents that routes the framework's internal CreateNew through
 * the public virtual CreateNew2, so that subclasses can override it; the default CreateNew2
 * returns whatever the base CreateNew builds.
 */
using Microsoft.WebTools.Languages.Html.Artifacts;
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.ContentTypes
{
    /// <summary>
    /// Contains artifacts in the document.
    /// </summary>
    public class DothtmlArtifactCollectionBase : ArtifactCollection
    {

        public DothtmlArtifactCollectionBase(IArtifactProcessor artifactProcessor) : base(artifactProcessor) { }
        public DothtmlArtifactCollectionBase(IEnumerable<IArtifactProcessor> artifactProcessors) : base(artifactProcessors) { }

        /// <summary>
        /// Every copy requested by the base class goes through CreateNew2, so an override there
        /// controls all clones.
        /// </summary>
        internal override ArtifactCollection CreateNew()
        {
            return CreateNew2();
        }

        public virtual ArtifactCollection CreateNew2()
        {
            return base.CreateNew();
        }
    }
}
