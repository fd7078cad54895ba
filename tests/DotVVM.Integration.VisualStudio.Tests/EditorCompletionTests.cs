/*
 * Tests completion through the host's Jobs. Type sends keys at a line and column and returns the
 * changed line, written as "n: text", followed by the list. In that list the selected item starts
 * with "> " and the others with two spaces. CompleteAsync returns items as "source: text". The
 * pages come from the sample project or from ShopPage.Make.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis.Text;
using Xunit;

namespace DotVVM.Integration.VisualStudio.Tests
{
    /// <summary>Completion as Visual Studio drives it, through the example host's editor and HTML editor stand-ins.</summary>
    public class EditorCompletionTests
    {
        /// <summary>
        /// Most tests here read this sample page but do not change it.
        /// </summary>
        private const string Page = "Views/Badges.dothtml";

        [Fact]
        public void TypingABraceClosesItListsTheBindingNamesAndEnterCommitsTheSelectedOne()
        {
            var document = Host.Open(Page);

            // Inside class="" of <p class="">.
            var typed = Host.Run(() => Host.Jobs.Type(document, 6, 15, new[] { "{" }));
            // typed[0] shows the line after the key was typed, and the "}" has been added
            // automatically.
            Assert.Equal("6:     <p class=\"{}\">{{value: NewTaskTitle}}</p>", typed[0]);
            Assert.Contains("> value", typed);
            Assert.Contains("  command", typed);

            // The line starts with four spaces and then `<p class="`, which is 14 characters.
            // Column 15 is inside the quotes, and after the "{" the caret is at 16, between the
            // braces. Enter writes the selected "value: " there.
            var committed = Host.Run(() => Host.Jobs.Type(document, 6, 16, new[] { "Enter" }));
            Assert.Equal("6:     <p class=\"{value: }\">{{value: NewTaskTitle}}</p>", committed[0]);
        }

        [Fact]
        public void TypingATagOpensTheHtmlSessionWithThePackagesSetAndTabCommitsTheSelectedControl()
        {
            var document = Host.Open("Views/TaskGrid.dothtml");

            // Inside the GridView: '<' starts the HTML editor's session; the package's set matches the typed name loosely.
            var typed = Host.Run(() => Host.Jobs.Type(document, 4, 1, new[] { "<dot:Te" }));
            Assert.Contains("> dot:TextBox", typed);
            Assert.Contains("  dot:Repeater", typed);

            // "<dot:Te" typed at column 1 is 7 characters long, so column 8 is right after it. Tab
            // replaces the typed name with "dot:TextBox" and leaves the rest of the line as it
            // was.
            var committed = Host.Run(() => Host.Jobs.Type(document, 4, 8, new[] { "Tab" }));
            Assert.Equal("4: <dot:TextBox</dot:GridView>", committed[0]);
        }

        [Fact]
        public void EnumValuesAndMarkupControlNamesAreListed()
        {
            var document = Host.Open(Page);

            var values = Host.Run(() => Host.Jobs.CompleteAsync(document, 5, 21));
            // Assert.Equal checks the order as well. Info, Warning, Danger is not alphabetical.
            Assert.Equal(new[] { "Values: Info", "Values: Warning", "Values: Danger" }, values);

            var elements = Host.Run(() => Host.Jobs.CompleteAsync(document, 5, 6));
            Assert.Contains("Children: cc:Badge", elements);
        }

        [Fact]
        public void CssClassValuesAreTheClassesOfTheProjectStyleSheets()
        {
            var document = Host.Open(Page);

            // In LabelCssClass="" of <cc:Badge>.
            var values = Host.Run(() => Host.Jobs.CompleteAsync(document, 5, 38));

            // Unlike the enum values, these class names are expected in alphabetical order.
            Assert.Equal(new[] { "Values: badge", "Values: badge-small", "Values: counter", "Values: done", "Values: task" }, values);
        }

        [Fact]
        public void AClassAddedToTheWorkspaceIsOfferedInViewModelCompletion()
        {
            const string addedItem = "DirectiveCompletionSource: SampleWebApp.ViewModels.AddedViewModel, SampleWebApp";
            var document = Host.Open(Page);
            var before = Host.Run(() => Host.Jobs.CompleteAsync(document, 1, 12));
            Assert.Contains("DirectiveCompletionSource: SampleWebApp.ViewModels.DefaultViewModel, SampleWebApp", before);
            Assert.DoesNotContain(addedItem, before);

            Host.Run(() =>
            {
                var workspace = Host.Get().Workspace;
                // The sample project is picked by its .csproj path, because the workspace can also
                // hold other projects, such as the hand-made one.
                var project = workspace.CurrentSolution.Projects.Single(p => p.FilePath == Path.Combine(Host.ProjectDirectory, "SampleWebApp.csproj"));
                var added = project.AddDocument("AddedViewModel.cs", SourceText.From("namespace SampleWebApp.ViewModels { public class AddedViewModel { } }"),
                    filePath: Path.Combine(Host.ProjectDirectory, "ViewModels", "AddedViewModel.cs"));
                // TryApplyChanges returns a bool, which gives the Func overload of Run something
                // to return.
                return workspace.TryApplyChanges(added.Project.Solution);
            });

            // The workspace raises its change event on the main thread later; the list is asked for again until it follows.
            var reopened = Host.Open(Page);
            // Completion is asked for up to 20 times with 250 ms pauses, about 5 seconds in all,
            // and the loop stops once the new item appears.
            var after = Host.Run(async () =>
            {
                var items = before;
                for (var i = 0; i < 20 && !items.Contains(addedItem); i++)
                {
                    await Task.Delay(250);
                    items = await Host.Jobs.CompleteAsync(reopened, 1, 12);
                }
                return items;
            });
            Assert.Contains(addedItem, after);
        }

        [Fact]
        public void BindingNamesAreListedRightAfterTheTypedName()
        {
            // `<p class="{co` is 13 characters, so column 14 is right after "co".
            var page = ShopPage.Make("ShopBindingNames", "<p class=\"{co}\"></p>");

            // <p class="{co|}">
            Assert.Contains("BindingCompletionSource: command", Host.Run(() => Host.Jobs.CompleteAsync(page, 3, 14)));
        }

        [Fact]
        public void InlineScriptContentIsNotReadAsMarkup()
        {
            var document = ShopPage.Make("ShopInlineScript", "<dot:InlineScript>if (a <b) { }</dot:InlineScript>\n<p></p>");

            // This reads the HTML editor's own tree, not the DotVVM parser's tree.
            var root = document.HtmlDocument.HtmlEditorTree.RootNode;
            Assert.Equal(new[] { "dot:InlineScript", "p" }, root.Children.Select(e => e.QualifiedName));
            // "<b" inside the script does not become a child element.
            Assert.Empty(root.Children[0].Children);
            // The closing </dot:InlineScript> is still matched, so the script text did not swallow
            // it.
            Assert.NotNull(root.Children[0].EndTag);
            // Right after the '<' of "a <b": script text, no HTML list.
            Assert.DoesNotContain(Host.Run(() => Host.Jobs.CompleteAsync(document, 3, 26)), item => item.StartsWith("Children:"));
        }
    }
}
