/*
 * Keeps the tokenized and parsed form of each Dothtml file, keyed by file name. An entry is built
 * by tokenizing and then parsing the whole text. Editor text arrives with a version through
 * AddOrUpdateFileCache. When a getter misses, the file is read from disk and gets version -1.
 * UpdateFileCache tries to patch an entry in place after a small edit. It succeeds only when the
 * edit lies inside one Text token, the version is newer, and every character passes the per-node
 * checks. On success it mutates that token and shifts the start of every later token. Each false
 * result returns before anything is changed.
 */
namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;

    using DotVVM.Framework.Compilation.Parser;
    using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
    using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
    using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
    using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
    using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;

    using Newtonsoft.Json;

    /// <summary>
    /// Caches the Dothtml tokens and syntax tree to work well in IntelliSense scenarios.
    /// </summary>
    [Export(typeof(IProcessedFilesCache))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DotVVMProcessedFilesCache : IProcessedFilesCache
    {
        /// <summary>
        /// Keys pass through NormailzeFileName and compare ignoring case, so "C:\a.dothtml" and
        /// "c:/A.dothtml" share one entry.
        /// </summary>
        private readonly ConcurrentDictionary<string, FileContentData> fileContentDataCache = new ConcurrentDictionary<string, FileContentData>(StringComparer.OrdinalIgnoreCase);

        public Guid guid { get; } = Guid.NewGuid();

        private void ThrowIfOutOfRange(IDothtmlTextProvider textProvider, TextRange range, string providerName, string rangeName)
        {
            // The accepted bounds run from 0 to one past the text length.
            var providerRange = TextRange.FromBounds(0, textProvider.Length + 1);

            if (!providerRange.ContainsRange(range))
            {
                throw new ArgumentOutOfRangeException(rangeName, $"{range.ToDisplayString()} exceeds range {providerRange.ToDisplayString()} of provider {providerName}.");
            }
        }

        public bool UpdateFileCache(string fullFileName, IDothtmlTextProvider oldText, IDothtmlTextProvider newText, TextRange oldRange, TextRange newRange)
        {
            // Both ranges are checked against their own providers before any text is read; a
            // failure throws ArgumentOutOfRangeException naming the bad range.
            ThrowIfOutOfRange(oldText, oldRange, nameof(oldText), nameof(oldRange));
            ThrowIfOutOfRange(newText, newRange, nameof(newText), nameof(newRange));

            string inserted = newText.GetText(newRange);
            string deleted = oldText.GetText(oldRange);

            // An uncached file is not created here; the caller gets false.
            if (!fileContentDataCache.TryGetValue(NormailzeFileName(fullFileName), out var fileData))
            {
                return false;
            }
            else if (fileData.Version >= newText.Version)
            {
                return false;
            }

            // Each token is paired with its index so that the tokens after the changed one can be
            // shifted later.
            var tokensByPosition = fileData.Tokens
                .Select((t, i) => new { Token = t, Index = i })
                .Where(t => t.Token.Type == DothtmlTokenType.Text &&
                            t.Token.ContainsRange(oldRange))
                .ToList();

            // This is the last node in the flattened list whose range contains the edit start.
            var tree = fileData.SyntaxTreeNodes.LastOrDefault(n => n.ContainsPosition(oldRange.StartPosition));

            // Patching requires exactly one enclosing Text token and an enclosing node; anything
            // else needs a full rebuild.
            if (tokensByPosition.Count != 1 || tree == null)
            {
                return false;
            }

            var tokenChanged = tokensByPosition.Single().Token;

            // The inserted and deleted texts both go through the same per-character rule, with
            // positions counted from the start of oldRange.
            if (!CheckInsertion(inserted, oldRange, tree, tokenChanged) ||
                !CheckInsertion(deleted, oldRange, tree, tokenChanged))
            {
                return false;
            }

            // Shifting starts at the token after the changed one, because that token is updated by
            // Update.
            var changedTokenIndex = tokensByPosition.Single().Index + 1;

            // Example: replacing 2 characters with 5 gives +3, so every later token moves right by
            // 3.
            var rangeChange = newRange.Length - oldRange.Length;

            tokenChanged.Update(oldRange, inserted, rangeChange);

            // The array holds references, so setting StartPosition mutates the cached token
            // objects themselves.
            for (var i = changedTokenIndex; i < fileData.Tokens.Length; i++)
            {
                var token = fileData.Tokens[i];
                token.StartPosition = token.StartPosition + rangeChange;
            }

            // Recording the new version makes a repeated or older change return false later.
            fileData.Version = newText.Version;

            return true;
        }

        /// <summary>
        /// An edit at the very start of the token is rejected. The edit is also rejected if any
        /// deleted character makes IsUnsafe return true.
        /// </summary>
        private bool CheckDeletion(string deletedText, TextRange oldRange, DothtmlNode changedNode, DothtmlToken changedTextToken)
        {
            if (oldRange.StartPosition == changedTextToken.StartPosition)
            {
                return false;
            }

            for (var i = 0; i < deletedText.Length; i++)
            {
                if (IsUnsafe(deletedText[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// An edit starting at the token's first position is rejected. Each character is then
        /// tested at its own position; empty text passes.
        /// </summary>
        private bool CheckInsertion(string insertedText, TextRange oldRange, DothtmlNode changedNode, DothtmlToken changedTextToken)
        {
            if (oldRange.StartPosition == changedTextToken.StartPosition)
            {
                return false;
            }

            for (var i = 0; i < insertedText.Length; i++)
            {
                if (!IsSafeInsertion(insertedText[i], oldRange.StartPosition + i, changedNode, changedTextToken))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// For a name inside an element, edits are allowed only in a self-closing tag, or in an
        /// opening tag with no matching end tag, and only with letters or digits.
        /// </summary>
        public bool IsSafeInsertion(char insetion, int changePosition, DothtmlNode affectedNode, DothtmlToken affectedToken)
        {
            if (affectedNode is DothtmlNameNode)
            {
                if (affectedNode.ParentNode is DothtmlElementNode el)
                {
                    return (el.IsSelfClosingTag || (el.CorrespondingEndTag == null && !el.IsClosingTag)) && char.IsLetterOrDigit(insetion);
                }
                else
                {
                    return char.IsLetterOrDigit(insetion);
                }
            }
            else if (affectedNode is DothtmlValueNode)
            {
                // For value nodes the result is IsUnsafe's result, so it is true for characters
                // outside whitespace and the listed delimiters.
                return IsUnsafe(insetion);
            }
            else
            {
                return char.IsLetterOrDigit(insetion);
            }
        }

        /// <summary>
        /// Example: 'a' or '.' gives true; a space, '&lt;' or ':' gives false.
        /// </summary>
        private static bool IsUnsafe(char insetion)
        {
            return !char.IsWhiteSpace(insetion) && insetion != '}' && insetion != '{' && insetion != '<' && insetion != '>' && insetion != '"' && insetion != '\'' && insetion != '/' && insetion != '\\' && insetion != ':';
        }

        /// <summary>
        /// For name nodes, no character satisfies the predicate. For value nodes, it is true for
        /// quotes and angle brackets, plus '{' when the change starts at the token start. Otherwise
        /// it is true for letters and digits.
        /// </summary>
        public Func<char, bool> GetSafeTextPredicate(DothtmlNode affectedNode, DothtmlToken affectedToken, int changeStart)
        {
            if (affectedNode is DothtmlNameNode)
            {
                return (c) => false;
            }
            else if (affectedNode is DothtmlValueNode)
            {
                var unsafeValueChars = new HashSet<char>() { '\'', '"', '>', '<' };
                if (affectedToken.StartPosition == changeStart)
                {
                    unsafeValueChars.Add('{');
                }

                return (c) => unsafeValueChars.Contains(c); ;
            }
            else
            {
                return char.IsLetterOrDigit;
            }
        }

        /// <summary>
        /// Adds the or updates the file cache.
        /// </summary>
        public void AddOrUpdateFileCache(string fullFileName, Lazy<string> text, int version)
        {
            // Blank names are ignored and never reach the dictionary.
            if (string.IsNullOrWhiteSpace(fullFileName))
            {
                return;
            }

            // On update, the old entry is kept when the version is non-negative and equals the
            // stored one; otherwise it is rebuilt. Lazy defers reading the text until a factory
            // actually runs. Version -1 always forces a rebuild.
            fileContentDataCache.AddOrUpdate(NormailzeFileName(fullFileName),
                (key) => CreateFileContentData(fullFileName, text.Value, version),
                (key, oldValue) => version >= 0 && oldValue.Version == version ? oldValue : CreateFileContentData(fullFileName, text.Value, version));
        }

        private string NormailzeFileName(string fullFileName)
        {
            // Only the separators are unified here; case is handled by the dictionary's comparer.
            return fullFileName.Replace('\\', '/');
        }

        private FileContentData CreateFileContentData(string fullFileName, string sourceText, int version)
        {
            try
            {
                var tokenizer = new DothtmlTokenizer(null);
                tokenizer.Tokenize(sourceText);
                var tokens = tokenizer.Tokens;

                var parser = new DothtmlParser();
                parser.Parse(tokens);

                return new FileContentData()
                {
                    Tokens = ImmutableArray.Create(tokens.ToArray()),
                    SyntaxTree = parser.Root,
                    Version = version,
                    SyntaxTreeNodes = parser.Root.EnumerateNodes().ToList()
                };
            }
            catch (Exception)
            {
                // A debugger attached at the point of failure stops here; the original exception
                // is then rethrown unchanged.
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                throw;
            }
        }

        /// <summary>
        /// Gets the current node.
        /// </summary>
        public DothtmlNode GetCurrentNode(string fullFileName, int currentCursorPosition)
        {
            // A cache miss loads the file from disk first, which throws FileNotFoundException if
            // the file is absent.
            var node = GetSyntaxTree(fullFileName).FindCurrentNode(currentCursorPosition);
            return node;
        }

        /// <summary>
        /// Gets the current token.
        /// </summary>
        public DothtmlToken GetCurrentToken(string fullFileName, int currentCursorPosition)
        {
            var tokens = GetTokens(fullFileName);
            var tokenIndex = tokens.FindCurrentTokenIndex(currentCursorPosition);

            var tok = tokens[tokenIndex];
            return tok;
        }

        /// <summary>
        /// Gets the current token index.
        /// </summary>
        public int GetCurrentTokenIndex(string fullFileName, int currentCursorPosition)
        {
            var tokens = GetTokens(fullFileName);
            return tokens.FindCurrentTokenIndex(currentCursorPosition);
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        public int GetVersion(string fullFileName)
        {
            // Returns -1 for entries loaded from disk rather than from the editor.
            return GetOrLoadFileContentData(fullFileName).Version;
        }

        /// <summary>
        /// Gets the syntax tree nodes.
        /// </summary>
        public List<DothtmlNode> GetSyntaxTreeNodes(string fullFileName)
        {
            return GetOrLoadFileContentData(fullFileName).SyntaxTreeNodes;
        }

        /// <summary>
        /// Gets the syntax tree.
        /// </summary>
        public DothtmlRootNode GetSyntaxTree(string fullFileName)
        {
            return GetOrLoadFileContentData(fullFileName).SyntaxTree;
        }

        /// <summary>
        /// Gets the tokens.
        /// </summary>
        public ImmutableArray<DothtmlToken> GetTokens(string fullFileName)
        {
            return GetOrLoadFileContentData(fullFileName).Tokens;
        }

        public ImmutableList<KeyValuePair<string, FileContentData>> GetValues()
        {
            // Returns a snapshot, so later cache changes do not alter the returned list.
            return fileContentDataCache.ToImmutableList();
        }

        /// <summary>
        /// Gets the or load file content data.
        /// </summary>
        private FileContentData GetOrLoadFileContentData(string fullFileName)
        {
            return fileContentDataCache.GetOrAdd(NormailzeFileName(fullFileName), (fileFullName) =>
            {
                // The existence check uses the normalized key, while the text is read using the
                // name as passed.
                if (!File.Exists(fileFullName))
                {
                    throw new FileNotFoundException($"File '{fileFullName}' was not found.", fileFullName);
                }

                var sourceText = File.ReadAllText(fullFileName);
                // Version -1 marks disk content, so any editor update with a non-negative version
                // replaces it.
                return CreateFileContentData(fullFileName, sourceText, -1);
            });
        }
    }
}
