/*
 * Checks how ClassificationLogic labels the parts of binding expressions in a page hosted by an
 * EngineHost. Ranges are offsets into the whole page text, so the expected positions come from
 * page.IndexOf on the same string.
 */
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Classification;
using Xunit;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Tests
{
    public class ClassificationTests
    {
        [Fact]
        public async Task LiteralsTypesAndInterpolatedStringsInBindingsAreClassified()
        {
            const string page =
                "@viewModel App.ViewModel, App\n" +
                "<p>{{value: Name == \"x\" ? System.Math.Abs(Count) : 1}}</p>\n" +
                "<p>{{value: $\"Hi {Name}\"}}</p>\n";
            using (var host = new EngineHost(Samples.ViewModel))
            {
                var file = host.AddView("Views/Default.dothtml", page);
                var context = await host.FileContextAsync(file);
                var bindings = context.SyntaxTreeNodes.OfType<DothtmlBindingNode>().ToList();
                var logic = new ClassificationLogic();

                // bindings[0] is the first binding in the page, the conditional expression;
                // bindings[1] is the interpolated string.
                var first = await logic.ClassifyExpresionHostAsync(context, bindings[0]);
                // Single throws when no classification, or more than one, starts at the first
                // occurrence of the text; "1}}" picks out the literal 1 after the colon.
                string TypeAt(string text) => first.Single(c => c.Range.StartPosition == page.IndexOf(text)).Type;
                Assert.Equal("string", TypeAt("\"x\""));
                Assert.Equal("number", TypeAt("1}}"));
                Assert.Equal("class name", TypeAt("Math"));
                // view-model properties keep the default colour
                Assert.DoesNotContain(first, c => c.Range.StartPosition == page.IndexOf("Count"));

                var interpolated = await logic.ClassifyExpresionHostAsync(context, bindings[1]);
                var start = page.IndexOf("$\"");
                // The interpolated string is split around the hole: "$\"" (2 characters), "Hi "
                // (3) and the closing quote at IndexOf("}\"}}") + 1, the character after {Name}'s
                // brace.
                Assert.Contains(interpolated, c => c.Type == "string" && c.Range.StartPosition == start && c.Range.Length == 2);
                Assert.Contains(interpolated, c => c.Type == "string" && c.Range.StartPosition == start + 2 && c.Range.Length == "Hi ".Length);
                Assert.Contains(interpolated, c => c.Type == "string" && c.Range.StartPosition == page.IndexOf("}\"}}") + 1 && c.Range.Length == 1);

                // a node that hosts no expression gives nothing
                Assert.Empty(await logic.ClassifyExpresionHostAsync(context, context.SyntaxTree));
            }
        }
    }
}
