/*
 * Checks the editor's completion sources on a page with deliberately cut-off expressions: after
 * Items[0]., after C, after the namespace in @import and inside an empty Name attribute. Each
 * caret offset is IndexOf plus the length of the probe text, so it lands just after that text.
 * FixedVersionProvider pins the DotVVM version that decides which directives are offered.
 * UnlicensedFacade reports no licence, under which resource names are not suggested. Two further
 * tests cover summary text taken from XML doc comments and the version filter for directives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Framework.ResourceManagement;
using DotVVM.Integration.VisualStudio.Common.Enums;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.Environment;
using DotvvmWeb.WebApi.Models.Licensing;
using Xunit;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Tests
{
    public class CompletionTests
    {
        /// <summary>
        /// Every line except the first is unfinished on purpose, so that each caret position below
        /// sits where a suggestion list would open.
        /// </summary>
        private const string Page =
            "@viewModel App.ViewModel, App\n" +
            "@import System.Collections.\n" +
            "<div class=\"{value: Items[0].}\">{{value: C}}</div>\n" +
            "<dot:RequiredResource Name=\"\" />\n";

        [Fact]
        public async Task BindingDirectiveAndMarkupSuggestions()
        {
            using (var host = new EngineHost(Samples.ViewModel))
            {
                // Registering a resource means the resource list is not empty, so the empty result
                // further down depends on the missing licence.
                host.Configuration.Resources.Register("site-script", new InlineScriptResource("alert(1)"));
                var file = host.AddView("Views/Default.dothtml", Page);
                // Version 4.2.0 is passed both to the binding completions and to the directive
                // filter.
                var versionProvider = new FixedVersionProvider(new Version(4, 2, 0));

                // members of the accessed type after a dot
                var afterDot = await BindingCompletionLogic.GetAllSuggestionsAsync(
                    await host.EditorContextAsync(file, Page.IndexOf("Items[0].") + "Items[0].".Length), versionProvider);
                // Title belongs to the type of an Items element; Count is a view-model member and
                // must not show up after the dot.
                Assert.Contains(afterDot, s => s.Name == "Title");
                Assert.DoesNotContain(afterDot, s => s.Name == "Count");

                // view-model members, binding parameters and keywords at the start of an expression
                var atStart = (await BindingCompletionLogic.GetAllSuggestionsAsync(
                    await host.EditorContextAsync(file, Page.IndexOf("{{value: C") + "{{value: C".Length), versionProvider)).ToList();
                // The SymbolKind check picks out the Count property itself; _root appears as a
                // binding parameter offered at the start.
                Assert.Contains(atStart, s => s.Name == "Count" && s.SymbolKind == Microsoft.CodeAnalysis.SymbolKind.Property);
                Assert.Contains(atStart, s => s.Name == "_root");

                // namespaces inside the imported one
                var importContext = await host.EditorContextAsync(file, Page.IndexOf("Collections.") + "Collections.".Length);
                // This runs in two stages: first all import completions are gathered, then they
                // are filtered to names under the namespace typed so far, which yields "Generic"
                // from System.Collections.Generic.
                var imports = await DirectiveCompletionLogic.ApplyImportDirectiveFilter(
                    await DirectiveCompletionLogic.GetDirectiveCompletions<DesignTimeImportDirective>(importContext, "import"), importContext);
                Assert.Contains(imports, s => s.Name == "Generic");

                // directive names valid in a page that has a @viewModel already
                var directives = CommonCompletionLogic.GetValidDirectives(true, new HashSet<string> { "viewModel", "import" }, versionProvider.Version);
                // viewModel and import are both in the set of used directives, yet only viewModel
                // is dropped, so import may be repeated; masterPage is still open.
                Assert.DoesNotContain("viewModel", directives);
                Assert.Contains("import", directives);
                Assert.Contains("masterPage", directives);

                // element names are offered without a licence, resource names only with one
                var html = new HtmlCompletionLogic(new UnlicensedFacade());
                // Offset + 1 places the caret right after "<", where element names are expected.
                var elements = await html.GetElementNamesAsync(await host.EditorContextAsync(file, Page.IndexOf("<div") + 1));
                Assert.Contains(elements, e => e.Text == "dot:Literal");
                // The lambda supplies an empty extra list, so any resource names would have to
                // come from the registered configuration.
                var resourceNames = await html.GetAttributeValuesAsync(
                    await host.EditorContextAsync(file, Page.IndexOf("Name=\"\"") + "Name=\"".Length), () => Enumerable.Empty<string>());
                Assert.Empty(resourceNames);
            }
        }

        [Fact]
        public async Task SummaryWithKeywordReferenceIsDescribed()
        {
            // The doc comment contains a <see langword/> element, which tests how non-text nodes
            // inside a summary are handled.
            const string code = "namespace App { public class Documented { /// <summary>Gives <see langword=\"null\"/> when empty.</summary>\n public string Value { get; set; } } }";
            using (var host = new EngineHost(code))
            {
                var compilation = await host.RoslynProject.GetCompilationAsync();
                var value = compilation.GetTypeByMetadataName("App.Documented").GetMembers("Value").Single();
                // The langword reference drops out, leaving the two spaces around it.
                Assert.Equal("Gives  when empty.", value.GetSummaryComment());
            }
        }

        [Fact]
        public void DirectivesOfNewerVersionsAreNotOfferedForAnOldVersion()
        {
            // With no directives used yet at version 1.1.0, viewModel is offered while service, js
            // and property are held back.
            var directives = CommonCompletionLogic.GetValidDirectives(false, new HashSet<string>(), new Version(1, 1, 0));
            Assert.Contains("viewModel", directives);
            Assert.DoesNotContain("service", directives);
            Assert.DoesNotContain("js", directives);
            Assert.DoesNotContain("property", directives);
        }

        /// <summary>
        /// Both methods return the same fixed version, whatever project is passed.
        /// </summary>
        private sealed class FixedVersionProvider : IDotvvmVersionProvider
        {
            public FixedVersionProvider(Version version) => Version = version;
            public Version Version { get; }
            public Task<Version> GetCurrentProjectDotvvmVersionAsync() => Task.FromResult(Version);
            public Task<Version> GetReferencedDotvvmVersionAsync(ProjectInfo project) => Task.FromResult(Version);
        }

        /// <summary>
        /// The licence server's answer here: not licensed.
        /// </summary>
        private sealed class UnlicensedFacade : ILicenseFacade
        {
            /// <summary>
            /// The accessors ignore subscribers, so LicenseChanged never reaches anyone.
            /// </summary>
            public event EventHandler LicenseChanged { add { } remove { } }
            public DateTime? ExtensionExpirationDate => null;
            public int LicenseExtensionId => 0;
            public int LicenseBootstrapId => 0;
            public int LicenseBootstrapFourId => 0;
            public int LicenseBootstrapFiveId => 0;
            public int LicensesBusinessPackId => 0;
            public bool IsLicensed => false;
            /// <summary>
            /// The members that return values report no licence, no login and zero ids; the rest
            /// throw NotSupportedException, so any call to them fails the test.
            /// </summary>
            public Task<bool> CheckExtensionLicenseAsync(Func<ILoginProvider> loginProvider, bool force = false) => Task.FromResult(false);
            public Task<UserLicenses> CheckLicensesAsync(Func<ILoginProvider> loginProvider, bool forceLogin = false) => throw new NotSupportedException();
            public Task<UserAccessData> GetStoredAccessDataAsync() => throw new NotSupportedException();
            public bool IsLoggedIn() => false;
            public void SignOut() { }
            public Task<bool> LoginAsync(LicenseRequest request) => Task.FromResult(false);
            public Task RefreshAccessTokenAsync() => throw new NotSupportedException();
            public Task<string> GetUserNameAsync() => throw new NotSupportedException();
            public Task<LicenseStatusDTO[]> GetLicenseStatusAsync(Func<ILoginProvider> loginProvider, bool force = false) => throw new NotSupportedException();
            public Task ActivateTrial(ProductId productId, Func<ILoginProvider> loginProvider, bool forceLogin = false) => throw new NotSupportedException();
        }
    }
}
