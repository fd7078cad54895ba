using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Classification;
using DotVVM.Integration.VisualStudio.EditorCommands;
using DotVVM.Integration.VisualStudio.EditorIntellisense;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completion;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProviders;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.GenerateCommnad;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.MissingBindingFix;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.MissingCommandFix;
using DotVVM.Integration.VisualStudio.ExampleHost;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.ErrorTagging;
using DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions.ExtractToProperty;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.WebTools.Languages.Html.Tree.Nodes;
using Xunit;

namespace DotVVM.Integration.VisualStudio.Tests
{
    /// <summary>
    /// The licensed jobs, each from right behind its licence check (which refuses here): what the package calls there,
    /// with the collaborators of the host's composition, on a page and view model made for the test.
    /// </summary>
    public class LicensedJobsTests
    {
        [Fact]
        public void SemanticColouringClassifiesTheLiteralsOfABinding()
        {
            // The binding holds one literal, so exactly one "number" span is expected. The search
            // text "1}}" is unique in the whole page, including the directive line.
            var page = ShopPage.Make("ShopColouring", "<p>{{value: Quantity + 1}}</p>");
            var provider = Host.Run(() => Host.Get().GetForContentType<IClassifierProvider>(page.TextBuffer.ContentType).OfType<DothtmlClassifierProvider>().Single());

            var spans = Host.Run(async () =>
            {
                var context = await provider.ContextProvier.GetContextAsync(page.TextBuffer);
                // The expression host is looked up at a position inside the binding, not at its
                // braces.
                var binding = context.SyntaxTree.GetCurrentBinding(page.Offset("Quantity"));
                return await provider.ClassificationLogic.ClassifyExpresionHostAsync(context, binding);
            });

            var span = Assert.Single(spans);
            Assert.Equal("number", span.Type);
            Assert.Equal(page.Offset("1}}"), span.Range.StartPosition);
        }

        [Fact]
        public void BindingValueCompletionOffersTheViewModelMembers()
        {
            var page = ShopPage.Make("ShopValueCompletion", "<dot:Literal Text=\"{value: }\" />");
            // The point is placed right after "{value: ", where the value is empty, so every view
            // model member should be offered.
            var point = new SnapshotPoint(page.TextBuffer.CurrentSnapshot, page.Offset("{value: ") + "{value: ".Length);
            // Both parts come from the host's composition: the source through its provider for
            // this view, and the value-binding provider from the exports.
            var (source, provider) = Host.Run(() => (
                Host.Get().GetForContentType<IAsyncCompletionSourceProvider>(page.TextBuffer.ContentType).OfType<BindingCompletionSourceProvider>().Single().GetOrCreate(page.TextView),
                Host.Get().ExportProvider.GetExportedValues<IAsyncDothtmlCompletionProvider>().OfType<ValueBindingCompletionProvider>().Single()));

            var items = Host.Run(async () =>
            {
                var context = await Host.Get().Get<IDothtmlCompletionContextProvider>().GetContextAsync(point);
                return (await provider.GetEntriesAsync(context, source)).Select(i => i.DisplayText).ToList();
            });

            Assert.Contains("CustomerName", items);
            Assert.Contains("Quantity", items);
        }

        [Fact]
        public void QuickInfoNamesTheViewModelProperty()
        {
            var page = ShopPage.Make("ShopQuickInfo", "<dot:Literal Text=\"{value: CustomerName}\" />");
            // The +3 places the cursor inside the name rather than at its start. The target range
            // must still cover the whole name.
            var position = page.Offset("CustomerName") + 3;

            var target = Host.Run(async () =>
            {
                var context = await Host.Get().Get<DothtmlCompletionContextProvider>().GetContextAsync(page.TextView, position);
                Assert.True(context.IsEverythingOk);
                var expressionHost = await context.DesignTimeTree.GetExpressionHostAsync(context.CursorPosition);
                return expressionHost.GetQuickInfoTarget(context.CursorPosition);
            });

            Assert.Equal("Shop.ViewModels.OrderViewModel.CustomerName", target.Symbol.ToDisplayString());
            Assert.Equal(page.Offset("CustomerName"), target.ActiveRange.StartPosition);
            Assert.Equal("CustomerName".Length, target.ActiveRange.Length);
        }

        [Fact]
        public void ErrorTagsMarkABindingToAMissingProperty()
        {
            // "Missing" is not a member of OrderViewModel, so exactly one error tag is expected,
            // starting at the name.
            var page = ShopPage.Make("ShopErrors", "<dot:Literal Text=\"{value: Missing}\" />");

            var errors = Host.Run(async () =>
            {
                var context = await Host.Get().Get<IDothtmlCompletionContextProvider>().GetContextAsync(page.TextBuffer);
                // The length of the whole snapshot is passed, so the tags cover the full page.
                return await Host.Get().Get<ErrorTaggerLogic>().ComputeTagsAsync(context, page.TextBuffer.CurrentSnapshot.Length);
            });

            var error = Assert.Single(errors);
            Assert.Equal(page.Offset("Missing"), error.Range.StartPosition);
            Assert.Contains("Missing", error.Message);
        }

        [Fact]
        public void GoToDefinitionOpensTheViewModelProperty()
        {
            var page = ShopPage.Make("ShopDefinition", "<dot:Literal Text=\"{value: CustomerName}\" />");
            // This context is read from the view, so the position has to be set on the caret
            // rather than passed as an offset.
            page.TextView.Caret.MoveTo(new SnapshotPoint(page.TextBuffer.CurrentSnapshot, page.Offset("CustomerName") + 3));

            Assert.True(Host.Run(async () =>
            {
                var context = await Host.Get().Get<IDothtmlCompletionContextProvider>().GetContextAsync(page.TextView);
                var expressionHost = await context.DesignTimeTree.GetExpressionHostAsync(context.CursorPosition);
                return Host.Get().Get<IWorkspaceAdapter>().TryGoToDefinition(expressionHost.GetCursorNode(context.CursorPosition)?.Symbol, context.RoslynProject, CancellationToken.None);
            }));

            var target = Host.Get().Workspace.LastNavigationTarget;
            Assert.Equal(ShopPage.ViewModelPath("ShopDefinition"), target.SourceTree.FilePath);
            Assert.Equal(ShopPage.ViewModel.Split('\n').ToList().FindIndex(l => l.Contains("CustomerName")), target.GetLineSpan().StartLinePosition.Line);
        }

        [Fact]
        public void GenerateCommandAddsTheMethodAndBindsIt()
        {
            // Click is left empty. The generated method is named from control plus property:
            // OrderButton + Click gives OrderButtonClick.
            var page = ShopPage.Make("ShopGenerateCommand", "<dot:OrderButton Click=\"\" />");
            var (element, attribute) = page.ElementAt(page.Offset("Click"));

            Host.Run(async () =>
            {
                var service = Host.Get().Get<GenerateCommandService>();
                Assert.True(await service.CanApplyAsync(page.TextBuffer, element, attribute));
                await service.GenerateCommandAsync(page.TextBuffer, element, attribute, CommandType.VoidCommand);
                return 0;
            });

            Assert.Contains("public void OrderButtonClick()", ShopPage.ViewModelText("ShopGenerateCommand"));
            Assert.Contains("<dot:OrderButton Click=\"{command: OrderButtonClick()}\" />", page.TextBuffer.CurrentSnapshot.GetText());
        }

        [Fact]
        public void CreateMissingPropertyAddsItToTheViewModel()
        {
            var page = ShopPage.Make("ShopMissingProperty", "<dot:Literal Text=\"{value: Total}\" />");
            // The +2 places the caret inside "Total", which OrderViewModel does not have.
            var caret = page.Offset("Total") + 2;
            var (_, attribute) = page.ElementAt(caret);

            Host.Run(async () =>
            {
                var service = Host.Get().Get<FixMissingBindingPropertyService>();
                Assert.True(await service.CanApplyAsync(page.TextBuffer, caret, attribute));
                Assert.Contains("Total", await service.GetActionDescriptionAsync(page.TextBuffer, caret, attribute));
                await service.PerformFixAsync(page.TextBuffer, attribute, caret);
                return 0;
            });

            Assert.Contains("Total { get; set; }", ShopPage.ViewModelText("ShopMissingProperty"));
            // A new run over the view model the fix wrote: the binding resolves, no error tag.
            var rerun = ShopPage.Make("ShopMissingPropertyRerun", "<dot:Literal Text=\"{value: Total}\" />", viewModel: ShopPage.ViewModelText("ShopMissingProperty"));
            Assert.Empty(Host.Run(async () => await Host.Get().Get<ErrorTaggerLogic>().ComputeTagsAsync(
                await Host.Get().Get<IDothtmlCompletionContextProvider>().GetContextAsync(rerun.TextBuffer), rerun.TextBuffer.CurrentSnapshot.Length)));
        }

        [Fact]
        public void CreateMissingCommandAddsATaskMethodThatCompiles()
        {
            // The view model has Save but not SaveAll, so the fix has something to create.
            var page = ShopPage.Make("ShopMissingCommand", "<dot:OrderButton Click=\"{command: SaveAll()}\" />");
            var caret = page.Offset("SaveAll") + 2;

            Host.Run(async () =>
            {
                var service = Host.Get().Get<FixMissingCommandBindingService>();
                Assert.True(await service.CanApplyAsync(page.TextBuffer, caret));
                // TaskCommand produces a method returning Task, even though the file has no using
                // for its namespace.
                await service.PerformFixAsync(page.TextBuffer, caret, CommandType.TaskCommand);
                return 0;
            });

            // The view model file has no usings of its own; the generated method must still compile.
            Assert.Contains("public Task SaveAll()", ShopPage.ViewModelText("ShopMissingCommand"));
            // The project is found by the name Make gave it. Only errors fail the check; warnings
            // are allowed.
            var compilation = Host.Run(() => Host.Get().Workspace.CurrentSolution.Projects.Single(p => p.Name == "ShopMissingCommand").GetCompilationAsync());
            Assert.Empty(compilation.GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error));
        }

        [Fact]
        public void CreateMissingCommandWithTwoArgumentsOfTheSameNameGivesEachAParameter()
        {
            // Both Replace calls match the exact spacing and line breaks of the ViewModel text.
            // Part.Id is a string and Item.Id is an int, so the two arguments share the name Id
            // but differ in type.
            var viewModel = ShopPage.ViewModel.Replace("public int Quantity { get; set; }",
                "public int Quantity { get; set; }\n\n        public Part Buyer { get; set; }\n\n        public Item Product { get; set; }")
                .Replace("    }\n}", "    }\n\n    public class Part { public string Id { get; set; } }\n\n    public class Item { public int Id { get; set; } }\n}");
            var page = ShopPage.Make("ShopMissingCommandArguments", "<dot:OrderButton Click=\"{command: SaveAll(Buyer.Id, Product.Id)}\" />", viewModel: viewModel);
            var caret = page.Offset("SaveAll") + 2;

            Host.Run(async () =>
            {
                var service = Host.Get().Get<FixMissingCommandBindingService>();
                Assert.True(await service.CanApplyAsync(page.TextBuffer, caret));
                await service.PerformFixAsync(page.TextBuffer, caret, CommandType.VoidCommand);
                return 0;
            });

            // The second parameter named "id" is given the suffix 2, and each parameter takes the
            // type of its argument.
            Assert.Contains("public void SaveAll(string id, int id2)", ShopPage.ViewModelText("ShopMissingCommandArguments"));
        }

        [Fact]
        public void ExtractToPropertyMovesTheValueToTheViewModel()
        {
            // Text holds a plain value, not a binding, so there is something to extract.
            var page = ShopPage.Make("ShopExtract", "<dot:Literal Text=\"Hello\" />");
            // The +1 places the offset inside the attribute name, so ElementAt returns that
            // attribute.
            var (element, attribute) = page.ElementAt(page.Offset("Text") + 1);

            Host.Run(async () =>
            {
                var service = Host.Get().Get<ExtractToPropertyService>();
                Assert.True(await service.CanApplyAsync(page.TextBuffer, element, attribute));
                await service.ExtractToPropertyAsync(page.TextBuffer, element, attribute);
                return 0;
            });

            // The property is named from control plus attribute: Literal + Text gives LiteralText.
            Assert.Contains("LiteralText", ShopPage.ViewModelText("ShopExtract"));
            Assert.Contains("<dot:Literal Text=\"{value: LiteralText}\" />", page.TextBuffer.CurrentSnapshot.GetText());
        }
    }

    /// <summary>
    /// A web project of its own for one test (folder and assembly named after it): the view model
    /// Shop.ViewModels.OrderViewModel, in a file without usings (or the text given), a control with a command property (the framework
    /// stand-in has none; it sits in the namespace the dot: prefix names), and the page Views/Order.dothtml.
    /// </summary>
    internal static class ShopPage
    {
        /// <summary>
        /// The file has no usings, so type names are written out in full. Tests compare generated
        /// text and line indices against this exact text.
        /// </summary>
        public const string ViewModel = @"namespace Shop.ViewModels
{
    public class OrderViewModel : DotVVM.Framework.ViewModel.DotvvmViewModelBase
    {
        public string CustomerName { get; set; }

        public int Quantity { get; set; }

        public void Save()
        {
        }
    }
}
";

        /// <summary>
        /// The control sits in the namespace the dot: prefix resolves to. Its Click property is of
        /// type Command, so command bindings and command generation apply to it.
        /// </summary>
        private const string Control = @"namespace DotVVM.Framework.Controls
{
    public class OrderButton : DotvvmControl
    {
        public static readonly DotVVM.Framework.Binding.DotvvmProperty ClickProperty =
            DotVVM.Framework.Binding.DotvvmProperty.Register<DotVVM.Framework.Binding.Expressions.Command, OrderButton>(c => c.Click, null);

        public DotVVM.Framework.Binding.Expressions.Command Click { get; set; }
    }
}
";

        /// <summary>
        /// Every call writes its files under Host.Root/project, overwriting what is there. Each
        /// test therefore needs its own project name.
        /// </summary>
        public static OpenDocument Make(string project, string markup, string directives = null, string viewModel = null)
        {
            // The sample project stays the solution's first, which the package reads as the solution opens.
            Host.Open("Views/Default.dothtml");
            var directory = Path.Combine(Host.Root, project);
            Directory.CreateDirectory(Path.Combine(directory, "ViewModels"));
            Directory.CreateDirectory(Path.Combine(directory, "Views"));
            File.WriteAllText(ViewModelPath(project), viewModel ?? ViewModel);
            File.WriteAllText(Path.Combine(directory, "OrderButton.cs"), Control);
            var page = Path.Combine(directory, "Views", "Order.dothtml");
            // The page is laid out as the directive, a blank line, then the markup. The directive
            // names the assembly by the project name, so the view model resolves only in that
            // project.
            File.WriteAllText(page, (directives ?? $"@viewModel Shop.ViewModels.OrderViewModel, {project}") + "\n\n" + markup + "\n");
            Host.Run(() => WebProject.Open(Host.Get(), directory));
            // The package reads the solution's projects again, in the background, once it hears that the solution opened.
            var projectSystem = Host.Run(() => Host.Get().Get<IProjectSystemService>());
            // This polls up to 100 times, waiting 100 ms before each check (about 10 s in all). If
            // the project never appears, the document is still opened and the failure shows up
            // later in the test.
            for (var i = 0; i < 100 && Host.Run(async () => { await Task.Delay(100); return await projectSystem.GetProjectByContainedFilePathAsync(page); }) == null; i++)
            {
            }
            return Host.Run(() => OpenDocument.Open(Host.Get(), page));
        }

        public static string ViewModelPath(string project) => Path.Combine(Host.Root, project, "ViewModels", "OrderViewModel.cs");

        public static string ViewModelText(string project) => File.ReadAllText(ViewModelPath(project));

        /// <summary>The offset of the first occurrence of the text in the page.</summary>
        public static int Offset(this OpenDocument page, string text) => page.TextBuffer.CurrentSnapshot.GetText().IndexOf(text, StringComparison.Ordinal);

        /// <summary>The HTML editor's element and attribute at the offset.</summary>
        public static (ElementNode, AttributeNode) ElementAt(this OpenDocument page, int offset)
        {
            page.HtmlDocument.HtmlEditorTree.GetPositionElement(offset, out var element, out var attribute);
            return (element, attribute);
        }
    }
}
