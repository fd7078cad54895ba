using Microsoft.CodeAnalysis;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using DotVVM.Framework.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense
{
    /// <summary>
    /// Contains contextual information about the dothtml file being edited in the editor.
    /// </summary>
    public class DothtmlEditorContext : DothtmlFileContext
    {
        /// <summary>
        /// Gets the position of the text cursor.
        /// </summary>
        public int CursorPosition { get; }

        /// <summary>
        /// Get the index of a token at the start of the document, or the index of a token that contains the cursor.
        /// </summary>
        public int CurrentTokenIndex => this.ProcessedFilesCache.GetCurrentTokenIndex(FileName, CursorPosition);

        /// <summary>
        /// Get the dothtml tree node of a node that contains the cursor.
        /// </summary>
        public DothtmlNode? CurrentNode => this.ProcessedFilesCache.GetCurrentNode(FileName, CursorPosition);

        /// <summary>
        /// Get the token at the start of the document, or the token that contains the cursor.
        /// </summary>
        public DothtmlToken CurrentToken => this.ProcessedFilesCache.GetCurrentToken(FileName, CursorPosition);

        /// <summary>
        /// Constructs a contextual information about the dothtml file being edited in the editor and recomputes the necessary bits.
        /// </summary>
        public DothtmlEditorContext(string fileName, string projectFileName, int cursorPosition, Project project, DotvvmConfiguration configuration, DesignTimeControlResolver controlResolver, CompilationTypeFinder typeFinder, DesignTimeTree designTimeTree, IProcessedFilesCache cache) : base(fileName, projectFileName, project, configuration, controlResolver, typeFinder, designTimeTree, cache)
        {
            // The cursor is the only state this class adds. CurrentTokenIndex, CurrentNode and
            // CurrentToken query the cache on every access with FileName and this position, so
            // they follow the cache as it changes after construction. They are not captured here.
            this.CursorPosition = cursorPosition;
        }
    }
}
