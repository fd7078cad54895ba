// Stand-in for Visual Studio's HTML editor: artifacts (non-HTML regions such as {...} bindings, @ directives and server
// comments). The collection asks its processors for the artifacts of a text; it finds none by itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.WebTools.Languages.Html.Editor.Projection;
using Microsoft.WebTools.Languages.Shared.Text;

namespace Microsoft.WebTools.Languages.Html.Artifacts
{
    public enum ArtifactTreatAs
    {
        Code,
        Comment
    }

    public interface IArtifact : ITextRange
    {
        ArtifactTreatAs TreatAs { get; }
        ITextRange InnerRange { get; }
        ITextRange LeftSeparator { get; }
        ITextRange RightSeparator { get; }
        string ClassificationType { get; }
        bool IsWellFormed { get; }
        AdditionalContentInclusion ContentInclusion { get; }
    }

    public class Artifact : TextRange, IArtifact
    {
        public Artifact(ArtifactTreatAs treatAs, ITextRange range, int leftSeparatorLength, int rightSeparatorLength, string classificationType, bool isWellFormed)
            : base(range.Start, range.Length)
        {
            TreatAs = treatAs;
            LeftSeparatorLength = Math.Min(leftSeparatorLength, range.Length);
            RightSeparatorLength = Math.Max(0, Math.Min(rightSeparatorLength, range.Length - LeftSeparatorLength));
            ClassificationType = classificationType;
            IsWellFormed = isWellFormed;
        }

        private int LeftSeparatorLength { get; }
        private int RightSeparatorLength { get; }
        public ArtifactTreatAs TreatAs { get; }
        public string ClassificationType { get; }
        public bool IsWellFormed { get; }
        public AdditionalContentInclusion ContentInclusion { get; set; }
        public ITextRange LeftSeparator => new TextRange(Start, LeftSeparatorLength);
        public ITextRange RightSeparator => new TextRange(End - RightSeparatorLength, RightSeparatorLength);
        public ITextRange InnerRange => TextRange.FromBounds(Start + LeftSeparatorLength, End - RightSeparatorLength);
    }

    public interface IArtifactProcessor
    {
        bool IsReady { get; }
        void GetArtifacts(ITextProvider text, ArtifactCollection artifactCollection);
    }

    public interface IArtifactProcessorProvider
    {
        IArtifactProcessor GetProcessor();
    }

    /// <summary>The artifacts of one text, sorted by position.</summary>
    public class ArtifactCollection : IEnumerable<IArtifact>
    {
        private readonly List<IArtifact> items = new List<IArtifact>();

        public ArtifactCollection(IArtifactProcessor artifactProcessor) : this(artifactProcessor == null ? new IArtifactProcessor[0] : new[] { artifactProcessor }) { }

        public ArtifactCollection(IEnumerable<IArtifactProcessor> artifactProcessors)
        {
            ArtifactProcessors = (artifactProcessors ?? new IArtifactProcessor[0]).Where(p => p != null).ToList();
        }

        public IEnumerable<IArtifactProcessor> ArtifactProcessors { get; }
        public int Count => items.Count;
        public IArtifact this[int index] => items[index];

        /// <summary>A new, empty collection with the same processors (called before each rebuild).</summary>
        internal virtual ArtifactCollection CreateNew() => new ArtifactCollection(ArtifactProcessors);

        /// <summary>Runs every ready processor over the text.</summary>
        public void Build(ITextProvider text)
        {
            items.Clear();
            foreach (var processor in ArtifactProcessors)
            {
                if (processor.IsReady)
                    processor.GetArtifacts(text, this);
            }
        }

        public void Add(IArtifact artifact)
        {
            int i = items.Count;
            while (i > 0 && items[i - 1].Start > artifact.Start) i--;
            items.Insert(i, artifact);
        }

        public void Clear() => items.Clear();

        /// <summary>Index of the artifact whose range holds the position (its end included), or -1.</summary>
        public int GetItemContaining(int position)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Start <= position && position <= items[i].End && (items[i].Contains(position) || position == items[i].End))
                    return i;
            }
            return -1;
        }

        /// <summary>Index of the first artifact that starts at or after the position, or -1.</summary>
        public int GetFirstItemAfterOrAtPosition(int position) => items.FindIndex(a => a.Start >= position);

        /// <summary>Index of the last artifact that starts at or before the position, or -1.</summary>
        public int GetLastItemBeforeOrAtPosition(int position) => items.FindLastIndex(a => a.Start <= position);

        /// <summary>
        /// A change is destructive when it touches an artifact's separators (or the text between two artifacts in a way
        /// that may open or close one); a change inside an artifact's inner range is not.
        /// </summary>
        public virtual bool IsDestructiveChange(int start, int oldLength, int newLength, ITextProvider oldText, ITextProvider newText)
        {
            if (start < 0 || start + oldLength > oldText.Length || start + newLength > newText.Length)
                throw new ArgumentOutOfRangeException(nameof(start));
            var changed = TextRange.FromBounds(start, start + oldLength);
            foreach (var a in items)
            {
                var inner = a.InnerRange;
                bool insideInner = start >= inner.Start && start + oldLength <= inner.End;
                if (insideInner)
                    return false;
                if (changed.Intersect(a) || (oldLength == 0 && a.Contains(start)))
                    return true;
            }
            return false;
        }

        public IEnumerator<IArtifact> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Microsoft.WebTools.Languages.Html.Parser.Def
{
    public interface ISensitiveFragmentSeparatorsInfo
    {
        string LeftSeparator { get; }
        string RightSeparator { get; }
    }

    public interface ICommentSeparatorInfo
    {
        string LeftCommentSeparator { get; }
        string RightCommentSeparator { get; }
    }
}
