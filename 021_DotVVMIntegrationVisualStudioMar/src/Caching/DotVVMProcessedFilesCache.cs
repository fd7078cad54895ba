/*
 * Keeps a parsed form of each Dothtml file (token list, syntax tree, flattened node list and a
 * version) in one shared dictionary. Its keys are paths with backslashes turned into forward
 * slashes, compared without regard to case. The getters load and parse a file from disk on first
 * request with version -1, while AddOrUpdateFileCache reparses supplied text whenever its version
 * differs. UpdateFileCache instead patches an entry in place for a small edit inside a single text
 * token: it checks the edited characters, rewrites that token and moves later tokens by the change
 * in length, or returns false without changing anything.
 */
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching
{
    /// <summary>
    /// Exported as one shared part, so every importer of IProcessedFilesCache works on the same
    /// dictionary.
    /// </summary>
    [Export(typeof(IProcessedFilesCache))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DotVVMProcessedFilesCache : IProcessedFilesCache
    {
        /// <summary>
        /// Entries are mutable objects that UpdateFileCache changes in place rather than replacing.
        /// </summary>
        private readonly ConcurrentDictionary<string, FileContentData> fileContentDataCache
            = new ConcurrentDictionary<string, FileContentData>(StringComparer.OrdinalIgnoreCase);


        private void ThrowIfOutOfRange(IDothtmlTextProvider textProvider, TextRange range, string providerName, string rangeName)
        {
            // Allowed bounds run from 0 to Length + 1, so a 10-character provider accepts ranges
            // within 0..11; anything beyond throws with both ranges in the message.
            var textRange = TextRange.FromBounds(0, textProvider.Length + 1);
            if (!textRange.ContainsRange(range))
            {
                throw new ArgumentOutOfRangeException(rangeName, $"{range.ToDisplayString()} exceeds range {textRange.ToDisplayString()} of provider {providerName}.");
            }
        }

        /// <summary>
        /// Tries to patch a cached entry for one edit, where oldRange is the replaced span in
        /// oldText and newRange is its replacement in newText; returns true only when the tokens
        /// were updated.
        /// </summary>
        public bool UpdateFileCache(string fullFileName, IDothtmlTextProvider oldText, IDothtmlTextProvider newText, TextRange oldRange, TextRange newRange)
        {
            // Both ranges are checked before any text is read, so a bad range throws here instead
            // of inside GetText.
            ThrowIfOutOfRange(oldText, oldRange, nameof(oldText), nameof(oldRange));
            ThrowIfOutOfRange(newText, newRange, nameof(newText), nameof(newRange));

            var insertedText = newText.GetText(newRange);
            var deletedText = oldText.GetText(oldRange);

            // With no entry there is nothing to patch; the file is not loaded here.
            if (!fileContentDataCache.TryGetValue(fullFileName.Replace('\\', '/'), out var dthtmlFileData))
            {
                return false;
            }

            // Edits whose version is not newer than the cached one are refused; an entry loaded
            // from disk has -1 and so accepts any nonnegative version.
            if (dthtmlFileData.Version >= newText.Version)
            {
                return false;
            }
            // Finds Text tokens that contain the whole old range, keeping each one's array
            // position so the tokens after it can be shifted.
            var tokens = dthtmlFileData.Tokens.Select((t, i) => new { Token = t, Index = i })
                .Where(t => t.Token.Type == DothtmlTokenType.Text && t.Token.ContainsRange(oldRange)).ToList();
            // Takes the last node in the flattened list that covers the edit's start position.
            var previousNode = dthtmlFileData.SyntaxTreeNodes.LastOrDefault(n => n.ContainsPosition(oldRange.StartPosition));

            // An edit covering zero or several text tokens, or lying in no node, is not patched.
            if (tokens.Count != 1 || previousNode == null)
            {
                return false;
            }
            var token = tokens.Single().Token;

            // Both the inserted and the deleted text must pass the per-character checks for the
            // affected node and token.
            if (!CheckInsertion(insertedText, oldRange, previousNode, token) 
                || !CheckInsertion(deletedText, oldRange, previousNode, token))
            {
                return false;
            }

            var skip = tokens.Single().Index + 1;
            // Replacing 3 characters with 5 gives a shift of +2, so every later token starts 2
            // further on; deleting 4 characters gives -4.
            var shiftAmount = newRange.Length - oldRange.Length;
            token.Update(oldRange, insertedText, shiftAmount);
            for (var i = skip; i < dthtmlFileData.Tokens.Length; i++)
            {
                var shiftedToken = dthtmlFileData.Tokens[i];
                shiftedToken.StartPosition += shiftAmount;
            }
            // Storing the new version makes a repeated call for the same edit return false.
            dthtmlFileData.Version = newText.Version;

            return true;
        }


        /// <summary>
        /// Refuses an edit starting at the token start, then refuses it if any deleted character is
        /// neither whitespace nor one of the delimiters listed in IsUnsafe.
        /// </summary>
        private bool CheckDeletion(string deletedText, TextRange oldRange, DothtmlNode changedNode, DothtmlToken changedTextToken)
        {
            if (oldRange.StartPosition == changedTextToken.StartPosition)
            {
                return false;
            }

            for (int i = 0; i < deletedText.Length; i++)
            {
                if (IsUnsafe(deletedText[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Refuses an edit that begins exactly at the token's start; otherwise it checks each
        /// character at its position, so inserting "ab" at 12 checks 'a' at 12 and 'b' at 13.
        /// </summary>
        private bool CheckInsertion(string insertedText, TextRange oldRange, DothtmlNode changedNode, DothtmlToken changedTextToken)
        {
            if (oldRange.StartPosition == changedTextToken.StartPosition)
            {
                return false;
            }

            for (int i = 0; i < insertedText.Length; i++)
            {
                if (!IsSafeInsertion(insertedText[i], oldRange.StartPosition + i, changedNode, changedTextToken))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Decides per character by node kind: names accept letters and digits, values accept
        /// characters that are neither whitespace nor delimiters, and other nodes accept letters
        /// and digits.
        /// </summary>
        public bool IsSafeInsertion(char insetion, int changePosition, DothtmlNode affectedNode, DothtmlToken affectedToken)
        {
            if (affectedNode is DothtmlNameNode)
            {
                // HTML name
                if (affectedNode.ParentNode is DothtmlElementNode parent)
                {
                    // An element name may change only when there is no separate end tag to keep in
                    // step: the element is self-closing, or it has no matching end tag and is not
                    // itself a closing tag.
                    return (parent.IsSelfClosingTag || (parent.CorrespondingEndTag == null && !parent.IsClosingTag))
                        && char.IsLetterOrDigit(insetion);
                }
                else
                {
                    return char.IsLetterOrDigit(insetion);
                }
            }
            else if (affectedNode is DothtmlValueNode)
            {
                return IsUnsafe(insetion);
            }

            return char.IsLetterOrDigit(insetion);
        }

        /// <summary>
        /// True for any character that is not whitespace and not one of } { &lt; &gt; " ' / \ :, so
        /// 'a' gives true while ' ' and '&lt;' give false.
        /// </summary>
        private static bool IsUnsafe(char insetion)
        {
            return !char.IsWhiteSpace(insetion) &&
                insetion != '}' &&
                insetion != '{' &&
                insetion != '<' &&
                insetion != '>' &&
                insetion != '"' &&
                insetion != '\'' &&
                insetion != '/' &&
                insetion != '\\' &&
                insetion != ':';
        }

        /// <summary>
        /// Builds a character test per node kind. For names it rejects everything. For values it is
        /// true for quotes and angle brackets, plus '{' when the change starts at the token start.
        /// Otherwise it is char.IsLetterOrDigit.
        /// </summary>
        public Func<char, bool> GetSafeTextPredicate(DothtmlNode affectedNode, DothtmlToken affectedToken, int changeStart)
        {
            if (affectedNode is DothtmlNameNode)
            {
                // html name
                return c => false;
            }
            else if (affectedNode is DothtmlValueNode)
            {
                var unsafeValueChars = new HashSet<char> { '\'', '"', '>', '<' };
                if (affectedToken.StartPosition == changeStart)
                {
                    unsafeValueChars.Add('{');
                }
                return c => unsafeValueChars.Contains(c);
            }

            return char.IsLetterOrDigit;
        }

        public void AddOrUpdateFileCache(string fullFileName, Lazy<string> text, int version)
        {
            // Null or whitespace names are ignored.
            if (string.IsNullOrWhiteSpace(fullFileName))
            {
                return;
            }

            // The Lazy text is read only when an entry is built; ConcurrentDictionary may run
            // these factories more than once under contention, so parsing can repeat.
            fileContentDataCache.AddOrUpdate(fullFileName.Replace('\\', '/'),
                // add new file data
                key => CreateFileContentData(fullFileName, text.Value, version),
                // update existing
                (key, oldValue) =>
                {
                    // A negative version always forces a reparse, and a matching nonnegative
                    // version keeps the existing entry.
                    if (version < 0 || oldValue.Version != version)
                    {
                        // generate new tokens and nodes
                        return CreateFileContentData(fullFileName, text.Value, version);
                    }
                    else
                    {
                        // do not regenerate
                        return oldValue;
                    }
                });
        }

        /// <summary>
        /// Generates the tokens and syntax tree nodes for a DotVVM source file.
        /// </summary>
        private FileContentData CreateFileContentData(string fullFileName, string sourceText, int version)
        {
            try
            {
                var tokenizer = new DothtmlTokenizer();
                tokenizer.Tokenize(sourceText);
                var tokens = tokenizer.Tokens;
                var parser = new DothtmlParser();
                parser.Parse(tokens);

                // Tokens are copied into an immutable array and the tree is flattened once, so
                // position lookups can scan a list instead of walking the tree.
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
                // On a tokenizer or parser failure, an attached debugger stops here before the
                // exception is rethrown with its stack intact.
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                throw;
            }
        }

        public DothtmlNode GetCurrentNode(string fullFileName, int currentCursorPosition)
        {
            // Like the other getters, this loads and parses the file on first access, so a missing
            // file surfaces as FileNotFoundException.
            return GetSyntaxTree(fullFileName).FindCurrentNode(currentCursorPosition);
        }

        public DothtmlToken GetCurrentToken(string fullFileName, int currentCursorPosition)
        {
            var tokens = GetTokens(fullFileName);
            // The index from the token search is used directly to index the array.
            var currentTokenIndex = tokens.FindCurrentTokenIndex(currentCursorPosition);
            return tokens[currentTokenIndex];
        }

        public int GetCurrentTokenIndex(string fullFileName, int currentCursorPosition)
        {
            return GetTokens(fullFileName).FindCurrentTokenIndex(currentCursorPosition);
        }

        public int GetVersion(string fullFileName)
        {
            return GetOrLoadFileContentData(fullFileName).Version;
        }

        public List<DothtmlNode> GetSyntaxTreeNodes(string fullFileName)
        {
            return GetOrLoadFileContentData(fullFileName).SyntaxTreeNodes;
        }

        public DothtmlRootNode GetSyntaxTree(string fullFileName)
        {
            return GetOrLoadFileContentData(fullFileName).SyntaxTree;
        }

        /// <summary>
        /// Gets the dothtml tokens for the specified file.
        /// </summary>
        public ImmutableArray<DothtmlToken> GetTokens(string fullFileName)
        {
            return GetOrLoadFileContentData(fullFileName).Tokens;
        }

        public ImmutableList<KeyValuePair<string, FileContentData>> GetValues()
        {
            // Returns a snapshot list of entries; later additions to the dictionary do not change
            // it, but the FileContentData objects are shared.
            return ImmutableList.ToImmutableList(fileContentDataCache);
        }


        /// <summary>
        /// Loads the file content data from disk if it is not in the cache yet.
        /// </summary>
        private FileContentData GetOrLoadFileContentData(string fullFileName)
        {
            // Runs the loader only on a cache miss; a file read from disk gets version -1, so any
            // later AddOrUpdateFileCache with another version replaces it.
            return fileContentDataCache.GetOrAdd(fullFileName.Replace('\\', '/'), fileFullName =>
            {
                if (!File.Exists(fileFullName))
                {
                    throw new FileNotFoundException($"File '{fileFullName}' was not found.", fileFullName);
                }

                var fileContent = File.ReadAllText(fullFileName);
                return CreateFileContentData(fullFileName, fileContent, -1);
            });
        }
    }
}
