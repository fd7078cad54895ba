/*
 * Checks how directives at the top of a view are analysed. An unknown view-model type and a type
 * imported without an alias must surface as error tags. A property directive in a control must
 * declare a typed property that the control's own bindings can read. Each test builds an
 * EngineHost over the sample view model and adds one view, then reads either the tagger's output
 * or the design-time tree built over the host's cache.
 */
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.ErrorTagging;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.LanguageTools.DesignTimeTree.Nodes;
using Xunit;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Tests
{
    public class DirectiveTests
    {
        [Fact]
        public async Task UnknownViewModelTypeAndTypeImportedWithoutAliasAreErrors()
        {
            const string page =
                "@viewModel App.Missing, App\n" +
                "@import System.Text.StringBuilder\n" +
                "<p></p>\n";
            using (var host = new EngineHost(Samples.ViewModel))
            {
                var file = host.AddView("Views/Default.dothtml", page);
                // The whole page length is passed as the range to tag, so every directive is
                // examined; the host's file context supplies the resolver and a fresh tree.
                var tags = await new ErrorTaggerLogic().ComputeTagsAsync(await host.FileContextAsync(file), page.Length);

                var notFound = tags.Single(t => t.Message == "Specified name was not found in the solution.");
                // The not-found tag starts at the type name, not at the directive keyword: here
                // offset 11, just after "@viewModel ".
                Assert.Equal(page.IndexOf("App.Missing"), notFound.Range.StartPosition);
                Assert.Contains(tags, t => t.Message.StartsWith("Types cannot be imported globaly."));
            }
        }

        [Fact]
        public async Task PropertyDirectiveDeclaresAControlPropertyForBindings()
        {
            const string control =
                "@viewModel App.ViewModel, App\n" +
                "@import DotVVM.Framework.Controls\n" +
                "@property string Label = \"none\", MarkupOptions.Required = true\n" +
                "<p>{{value: _control.Label}}</p>\n";
            using (var host = new EngineHost(Samples.ViewModel))
            {
                var file = host.AddView("Controls/Labelled.dotcontrol", control);
                var tree = new DesignTimeTree(file, host.Cache, host.ResolverProvider);
                var root = await tree.GetRootAsync();

                var property = root.Directives["property"].OfType<DesignTimePropertyDirective>().Single();
                Assert.Equal("System.String", property.PropertyType.FullName);
                Assert.Empty(property.Errors);
                // the attribute is found with the Attribute suffix, and its property is resolved
                var attribute = property.Attributes.OfType<DesignTimeDirectiveAttributeReference>().Single();
                Assert.Equal("DotVVM.Framework.Controls.MarkupOptionsAttribute", attribute.Type.FullName);
                // The offset lands two characters into "true", inside the attribute's initializer,
                // where completion is expected to offer the type of MarkupOptions.Required.
                Assert.Equal("System.Boolean", property.GetIsInitializerCompletion(control.IndexOf("true") + 2).FullName);

                // The only binding is the one in the paragraph; its string result shows that the
                // directive's property is readable through _control.
                var binding = (await tree.GetBindingsAsync()).Single();
                Assert.Empty(binding.Errors);
                Assert.Equal("System.String", binding.ResultType.FullName);
            }
        }
    }
}
