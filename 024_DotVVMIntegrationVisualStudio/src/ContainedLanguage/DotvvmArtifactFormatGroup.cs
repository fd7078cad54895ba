/*
 * Wraps a single source artifact as a format group, copying its treatment, range, separator
 * lengths, classification and content inclusion, and listing it as the only source artifact. The
 * source must also be an IHtmlToken, because its well-formedness is read through that cast, which
 * throws otherwise. MaintainWhitespacePresenceAroundCode is always false, and TagEquivalent starts
 * as None.
 */
using Microsoft.Html.Core.Artifacts;
using Microsoft.Html.Core.Format.Def;
using Microsoft.Html.Core.Parser.Def;
using Microsoft.Web.Core.Text;
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.ContainedLanguage
{
    public class DotvvmArtifactFormatGroup : Microsoft.Html.Core.Artifacts.Artifact, IArtifactFormatGroup
    {
        public int? ClosingIndentSize { get; set; }
        public bool NoLineBreakAfter { get; set; }
        public bool NoWhitespaceAfterLeftSeparator { get; set; }
        public bool MaintainWhitespacePresenceAroundCode { get; } = false;
        public bool OpensScope { get; set; }
        public ArtifactTagEquivalent TagEquivalent { get; set;  } = ArtifactTagEquivalent.None;
        public IList<IArtifact> SourceArtifacts { get; set; }

        public DotvvmArtifactFormatGroup(IArtifact source):
            base(source.TreatAs, source, source.LeftSeparator.Length, source.RightSeparator.Length, source.ClassificationType, ((IHtmlToken)source).IsWellFormed)
        {
            this.ContentInclusion = source.ContentInclusion;
            this.SourceArtifacts = new[] { source };
        }
    }
}
