/*
 * Checks the design-time tree that editor features read. It covers resolved directives and
 * data-context types, binding result types and errors, and finding a control by offset inside a
 * template. It also covers binding resolution with lazy bindings turned off, type-name parsing in
 * CompilationTypeFinder, and a property group's value type. Most tests build an EngineHost, add
 * one view, create a DesignTimeTree over the host's cache and resolver provider, and await
 * GetRootAsync before reading nodes or GetBindingsAsync.
 */
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.CodeAnalysis;
using Xunit;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Tests
{
    public class TreeTests
    {
        /// <summary>
        /// One view holds every case of the first test: an aliased namespace import, bindings on
        /// the root context, a DataContext change, arithmetic, and a field.
        /// </summary>
        private const string Page =
            "@viewModel App.ViewModel, App\n" +
            "@import Generic = System.Collections.Generic\n" +
            "<div class=\"{value: Name}\">\n" +
            "  <p DataContext=\"{value: Items[0]}\">{{value: Title}}</p>\n" +
            "  {{value: Count + 1}}\n" +
            "  <span class=\"{value: Hits}\" />\n" +
            "</div>\n";

        [Fact]
        public async Task ControlsPropertiesDataContextsDirectivesAndBindingsAreResolved()
        {
            using (var host = new EngineHost(Samples.ViewModel))
            {
                var file = host.AddView("Views/Default.dothtml", Page);
                var tree = new DesignTimeTree(file, host.Cache, host.ResolverProvider);
                var root = await tree.GetRootAsync();
                Assert.NotNull(root);

                var viewModel = root.Directives["viewModel"].OfType<DesignTimeViewModelDirective>().Single();
                Assert.Equal("App.ViewModel", viewModel.ResolvedType.FullName);
                var import = root.Directives["import"].OfType<DesignTimeImportDirective>().Single();
                // An aliased import of a namespace counts as a namespace import, and its symbol is
                // the namespace itself.
                Assert.True(import.IsNamespace);
                Assert.Equal("System.Collections.Generic", import.ImportedSymbol.ToDisplayString());
                // The root's data context comes from the viewModel directive.
                Assert.Equal("App.ViewModel", root.DataContextTypeStack.DataContextType.FullName);

                var div = root.Content.Single(c => c.DothtmlNode is DotVVM.Framework.Compilation.Parser.Dothtml.Parser.DothtmlElementNode);
                var paragraph = div.Content.First(c => (c.DothtmlNode as DotVVM.Framework.Compilation.Parser.Dothtml.Parser.DothtmlElementNode)?.TagName == "p");
                // DataContext on <p> moves its content to the item type, with the view model as the parent
                var itemContext = paragraph.Content.Single().DataContextTypeStack;
                Assert.Equal("App.Item", itemContext.DataContextType.FullName);
                Assert.Equal("App.ViewModel", itemContext.Parent.DataContextType.FullName);

                var bindings = await tree.GetBindingsAsync();
                // Finds a binding by its trimmed text; Single fails the test if that text matches
                // more than one binding.
                string ResultOf(string value) => bindings.Single(b => b.Value.Trim() == value).ResultType.FullName;
                Assert.Equal("System.String", ResultOf("Name"));
                Assert.Equal("System.String", ResultOf("Title"));
                Assert.Equal("System.Int32", ResultOf("Count + 1"));
                // The DataContext binding itself yields Item, which is why Title resolves inside
                // the paragraph.
                Assert.Equal("App.Item", ResultOf("Items[0]"));

                var name = bindings.Single(b => b.Value.Trim() == "Name");
                Assert.Empty(name.Errors);
                // Takes the first identifier that is a property, skipping any other resolved
                // symbols in the binding.
                var identifier = name.ResolvedIdentifiers.First(i => i.Symbol is IPropertySymbol);
                Assert.Equal("App.ViewModel.Name", identifier.Symbol.ToDisplayString());
                // Bindings also carry implicit parameters such as _root.
                Assert.Contains(name.BindingLocalParameters, p => p.Name == "_root");

                // a field is not serialized to the client, so a value binding may not read it
                var field = bindings.Single(b => b.Value.Trim() == "Hits");
                Assert.Contains(field.Errors, e => e.Message.Contains("Fields cannot be translated"));
            }
        }

        [Fact]
        public async Task ControlInsideATemplateItemIsFound()
        {
            const string page =
                "@viewModel App.ViewModel, App\n" +
                "<dot:Repeater DataSource=\"{value: Items}\">\n" +
                "  <div><p>{{value: Title}}</p></div>\n" +
                "</dot:Repeater>\n";
            using (var host = new EngineHost(Samples.ViewModel))
            {
                var file = host.AddView("Views/Default.dothtml", page);
                var root = await new DesignTimeTree(file, host.Cache, host.ResolverProvider).GetRootAsync();
                // the cursor is in the content of the template's <div>, on the <p> inside it
                var found = root.FindControl(page.IndexOf("<p>") + 1);
                // The match is the inner p element, not the template's div or the Repeater.
                Assert.Equal("p", (found.DothtmlNode as DotVVM.Framework.Compilation.Parser.Dothtml.Parser.DothtmlElementNode)?.TagName);
            }
        }

        [Fact]
        public async Task ImmediateResolutionAndAssignmentRules()
        {
            const string page =
                "@viewModel App.ViewModel, App\n" +
                "<p class=\"{value: Name}\" title=\"{value: Count = 1}\" data-x=\"{command: Count = 1}\"></p>\n";
            using (var host = new EngineHost(Samples.ViewModel))
            {
                // bindings resolved one by one while the tree is built, not lazily in one batch
                host.GetConfiguration().GetPersistent().UseLazyBindings = false;
                var file = host.AddView("Views/Default.dothtml", page);
                var tree = new DesignTimeTree(file, host.Cache, host.ResolverProvider);
                Assert.NotNull(await tree.GetRootAsync());
                var bindings = await tree.GetBindingsAsync();

                var name = bindings.Single(b => b.Value.Trim() == "Name");
                // With lazy bindings off, the binding is already resolved when it is read.
                Assert.True(name.IsResolved);
                Assert.Equal("System.String", name.ResultType.FullName);
                // an assignment is a command's job
                var assignments = bindings.Where(b => b.Value.Trim() == "Count = 1").ToList();
                // The two "Count = 1" bindings are told apart by the prefix of their binding
                // type's name.
                Assert.Contains(assignments.Single(b => b.BindingType.Name.StartsWith("Value")).Errors, e => e.Message == "Assigment cannot be used in value bindings.");
                Assert.Empty(assignments.Single(b => b.BindingType.Name.StartsWith("Command")).Errors);
            }
        }

        [Fact]
        public async Task GenericTypeNamesAndNonGenericCollectionsAreResolved()
        {
            using (var host = new EngineHost(Samples.ViewModel))
            {
                var compilation = await host.RoslynProject.GetCompilationAsync();
                // Works on the compilation alone, without a view or resolver.
                var finder = new CompilationTypeFinder(compilation);
                // Takes assembly-qualified CLR type names with nested bracketed arguments and
                // returns the display form of the Roslyn symbol.
                string Find(string name) => finder.FindType(name).Symbol.ToDisplayString();

                // arguments that differ only after their first comma are different types
                Assert.Equal("System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, int>>",
                    Find("System.Collections.Generic.List`1[[System.Collections.Generic.KeyValuePair`2[[System.String, mscorlib],[System.Int32, mscorlib]], mscorlib]]"));
                Assert.Equal("System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, bool>>",
                    Find("System.Collections.Generic.List`1[[System.Collections.Generic.KeyValuePair`2[[System.String, mscorlib],[System.Boolean, mscorlib]], mscorlib]]"));

                // a non-generic collection interface has object items
                var list = new DesignTimeTypeDescriptor(compilation.GetTypeByMetadataName("System.Collections.IList"));
                // The element type of IList resolves to object.
                Assert.Equal("System.Object", list.TryGetArrayElementOrIEnumerableType().FullName);
            }
        }

        [Fact]
        public async Task PropertyGroupTakesTheValueTypeOfItsAttribute()
        {
            const string control = @"
namespace App
{
    public class Tagged : DotVVM.Framework.Controls.DotvvmControl
    {
        [DotVVM.Framework.Controls.PropertyGroup(""count-"", ValueType = typeof(int))]
        public System.Collections.Generic.Dictionary<string, object> Counts { get; set; }
    }
}";
            // The control source is appended to the sample, so both compile into the one project.
            using (var host = new EngineHost(Samples.ViewModel + control))
            {
                var file = host.AddView("Views/Default.dothtml", Samples.Page);
                // The resolver is requested for a view's path, so a page is added first.
                var resolver = await host.ResolverProvider.GetControlResolverAsync(file);
                var compilation = await host.RoslynProject.GetCompilationAsync();
                var tagged = new DesignTimeTypeDescriptor(compilation.GetTypeByMetadataName("App.Tagged"));
                // Builds control metadata straight from the Roslyn type wrapped as a control type,
                // with no markup involved.
                var metadata = resolver.BuildControlMetadata(new DesignTimeControlType(tagged));
                // The dictionary holds object, yet the group's property type is Int32, taken from
                // ValueType on the attribute.
                Assert.Equal("System.Int32", metadata.PropertyGroups.Single(g => g.Prefix == "count-").PropertyGroup.PropertyType.FullName);
            }
        }
    }
}
