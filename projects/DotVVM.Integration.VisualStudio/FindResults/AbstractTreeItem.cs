namespace DotVVM.Integration.VisualStudio.FindResults
{
    /// <summary>
    /// One entry of a result list in the object manager: its glyph, the text shown for it and
    /// where it leads.
    /// </summary>
    public abstract class AbstractTreeItem
    {
        public ushort GlyphIndex { get; }

        public string FilePath { get; private set; }

        public int LineNumber { get; private set; }

        public int Column { get; private set; }

        public int Offset { get; private set; }

        public string LineText { get; private set; }

        public int SpanLength { get; private set; }

        public string ProjectNameDisambiguator { get; private set; }

        public string Description { get; private set; }

        public string DisplayText { get; private set; }

        protected AbstractTreeItem(ushort glyphIndex)
        {
            GlyphIndex = glyphIndex;
        }

        /// <summary>
        /// The display text is the file path, followed by the line and column when a line is
        /// given (1-based) and by the project name when it must be told apart.
        /// </summary>
        protected void SetDisplayProperties(string filePath, int lineNumber, int column, int offset, string lineText, int spanLength, string projectNameDisambiguator, string description)
        {
            FilePath = filePath;
            LineNumber = lineNumber;
            Column = column;
            Offset = offset;
            LineText = lineText;
            SpanLength = spanLength;
            ProjectNameDisambiguator = projectNameDisambiguator;
            Description = description;

            var text = filePath;
            if (lineNumber > 0)
            {
                text += $" - ({lineNumber}, {column})";
            }
            if (!string.IsNullOrEmpty(lineText))
            {
                text += " : " + lineText;
            }
            if (!string.IsNullOrEmpty(projectNameDisambiguator))
            {
                text += $" [{projectNameDisambiguator}]";
            }
            DisplayText = text;
        }

        public abstract int GoToSource();

        public virtual bool CanGoToReference() => false;
    }
}
