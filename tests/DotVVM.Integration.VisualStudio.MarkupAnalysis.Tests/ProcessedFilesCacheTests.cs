/*
 * Exercises the processed-files cache directly, without EngineHost, since it needs only a path, a
 * text and a version. One file is loaded at version 1. The tests then check its tokens, syntax
 * tree and offset lookups, an in-place patch after a harmless edit, the refusal to patch edits
 * that could change structure, and the version rules of AddOrUpdateFileCache. The last test checks
 * that AsyncCache still works after its factory has failed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using Xunit;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Tests
{
    public class ProcessedFilesCacheTests
    {
        private const string File = "/views/Default.dothtml";
        private const string Text = "@viewModel App.ViewModel, App\n<div class=\"box\">Hello</div>";

        /// <summary>
        /// Each test gets a new cache holding Text at version 1 under a fixed path that never
        /// touches disk.
        /// </summary>
        private static DotVVMProcessedFilesCache Load()
        {
            var cache = new DotVVMProcessedFilesCache();
            cache.AddOrUpdateFileCache(File, new Lazy<string>(() => Text), 1);
            return cache;
        }

        [Fact]
        public void TextIsTokenizedParsedAndFollowsASafeEdit()
        {
            var cache = Load();
            // Concatenating all token texts gives back the source exactly, so the tokens cover
            // every character, whitespace included.
            Assert.Equal(Text, string.Concat(cache.GetTokens(File).Select(t => t.Text)));
            var tree = cache.GetSyntaxTree(File);
            Assert.Equal("viewModel", tree.Directives.Single().Name);
            Assert.Equal("div", tree.Content.OfType<DothtmlElementNode>().Single().TagName);

            // Two characters into "Hello", inside the literal, where both the node and the token
            // are looked up.
            var caret = Text.IndexOf("Hello") + 2;
            Assert.IsType<DothtmlLiteralNode>(cache.GetCurrentNode(File, caret));
            Assert.Equal("Hello", cache.GetCurrentToken(File, caret).Text);

            // typing letters inside a text token patches the cached tokens in place
            var edited = Text.Insert(caret, "XY");
            // The old and new providers carry versions 1 and 2; the ranges say an empty span at
            // the caret became two characters.
            Assert.True(cache.UpdateFileCache(File, new DothtmlStringTextProvider(Text, 1), new DothtmlStringTextProvider(edited, 2),
                new TextRange(caret, 0), new TextRange(caret, 2)));
            Assert.Equal(edited, string.Concat(cache.GetTokens(File).Select(t => t.Text)));
            Assert.Equal("HeXYllo", cache.GetCurrentToken(File, caret).Text);
            // Later tokens are shifted: the closing tag's start moves two characters, to its index
            // in the edited text.
            Assert.Equal(edited.IndexOf("</div>"), cache.GetTokens(File).Last(t => t.Type == DothtmlTokenType.OpenTag).StartPosition);
            // A successful patch moves the entry to the new provider's version.
            Assert.Equal(2, cache.GetVersion(File));
        }

        [Theory]
        [InlineData("<")]   // would start a tag: the file has to be parsed again
        [InlineData(" ")]
        public void UnsafeInsertionIsNotPatched(string inserted)
        {
            var cache = Load();
            var caret = Text.IndexOf("Hello") + 2;
            var edited = Text.Insert(caret, inserted);

            // False leaves the entry unpatched and at version 1, so the caller has to add the file
            // again to reparse it.
            Assert.False(cache.UpdateFileCache(File, new DothtmlStringTextProvider(Text, 1), new DothtmlStringTextProvider(edited, 2),
                new TextRange(caret, 0), new TextRange(caret, inserted.Length)));
            Assert.Equal(1, cache.GetVersion(File));
        }

        [Fact]
        public void SameVersionKeepsTheEntryAndNewerVersionReparses()
        {
            var cache = Load();
            // The throwing factory proves that an equal version keeps the old entry without
            // reading the new text.
            cache.AddOrUpdateFileCache(File, new Lazy<string>(() => throw new InvalidOperationException("not read")), 1);
            Assert.Equal(Text, string.Concat(cache.GetTokens(File).Select(t => t.Text)));

            cache.AddOrUpdateFileCache(File, new Lazy<string>(() => "<span/>"), 2);
            Assert.Equal("span", cache.GetSyntaxTree(File).Content.OfType<DothtmlElementNode>().Single().TagName);
        }

        [Fact]
        public async Task AsyncCacheIsUsableAfterTheFactoryFails()
        {
            var cache = new AsyncCache<string>();
            // The factory throws synchronously, and the failure reaches the caller as an
            // InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => cache.GetOrCreateAsync(() => throw new InvalidOperationException("no value")));

            var second = cache.GetOrCreateAsync(() => Task.FromResult("value"));
            // A five-second limit turns a hang after the failed attempt into a test failure
            // instead of a stuck run.
            Assert.Same(second, await Task.WhenAny(second, Task.Delay(5000)));
            Assert.Equal("value", await second);
        }
    }
}
