/*
 * Tests directive value completion at the caret right after the typed text. ShopPage.Make builds a
 * page from markup plus directive lines, and CompleteAsync takes a 1-based line and column and
 * returns items as "source: text".
 */
using Xunit;

namespace DotVVM.Integration.VisualStudio.Tests
{
    /// <summary>Directive value completion where one types: right after the last character of the value.</summary>
    public class DirectiveValueCompletionTests
    {
        [Fact]
        public void TypesAndNamespacesAreOfferedAtTheEndOfTheTypedValue()
        {
            // Columns are counted 1-based. "@viewModel Shop.ViewModels." is 27 characters long, so
            // column 28 is right after the dot. "@import Sh" is 10 characters, so its column is
            // 11.
            var page = ShopPage.Make("ShopDirectives", "<p></p>", "@viewModel Shop.ViewModels.\n@import Sh");

            // @viewModel Shop.ViewModels.|
            Assert.Contains("DirectiveCompletionSource: Shop.ViewModels.OrderViewModel, ShopDirectives", Host.Run(() => Host.Jobs.CompleteAsync(page, 1, 28)));
            // @import Sh|
            Assert.Contains("DirectiveCompletionSource: Shop", Host.Run(() => Host.Jobs.CompleteAsync(page, 2, 11)));
        }

        [Fact]
        public void TypesAreOfferedInTheWhitespaceAfterTheDirectiveName()
        {
            // There are two spaces after "@viewModel". Column 11 is the first space, and column 12
            // sits between the two spaces.
            var page = ShopPage.Make("ShopDirectiveSpace", "<p></p>", "@viewModel  Shop.ViewModels.OrderViewModel, ShopDirectiveSpace");

            // @viewModel | Shop.ViewModels.OrderViewModel, ShopDirectiveSpace
            var items = Host.Run(() => Host.Jobs.CompleteAsync(page, 1, 12));
            Assert.Contains("DirectiveCompletionSource: Shop.ViewModels.OrderViewModel, ShopDirectiveSpace", items);
            // Between the directive name and its value, only types are offered, not directive
            // names such as import.
            Assert.DoesNotContain("DirectiveCompletionSource: import", items);
        }
    }
}
