/*
 * Checks ViewModelInfoParser, which turns view-model JSON into a tree of IViewModelProperty nodes.
 * It also checks ViewModelInfoViewModel, which sets each node's IsVisible and IsExpanded from the
 * options switch and the search text. Objects and arrays become ObjectViewModelProperty nodes with
 * child Properties, and other values become leaves with a type name and a string value.
 */
using System.Linq;
using DotVVM.Integration.VisualStudio.Diagnostics.ViewModels.ViewModel;
using Xunit;

namespace DotVVM.Integration.VisualStudio.Diagnostics.Tests
{
    public class ViewModelInfoParserTests
    {
        /// <summary>
        /// Holds one value of each JSON kind. The "$csrfToken" and "$type" keys start with "$", but
        /// "Age$options" only contains it.
        /// </summary>
        private const string Json = @"{
            ""$csrfToken"": ""skipped"",
            ""Name"": ""Alice"",
            ""Age"": 42,
            ""Ratio"": 0.5,
            ""Manager"": null,
            ""IsActive"": true,
            ""Tags"": [ ""a"", 7 ],
            ""Address"": { ""$type"": ""skipped"", ""City"": ""Prague"", ""Zip"": 11000 },
            ""Age$options"": { ""Required"": true, ""Format"": ""n0"" }
        }";

        /// <summary>
        /// Fails if the node is a leaf, because the cast throws, and fails unless exactly one child
        /// has the name.
        /// </summary>
        private static IViewModelProperty Get(IViewModelProperty property, string name)
        {
            return ((ObjectViewModelProperty)property).Properties.Single(p => p.Name == name);
        }

        [Fact]
        public void JsonBecomesATreeOfTypedPropertiesWithoutDollarKeys()
        {
            var info = new ViewModelInfoParser().ParseInfo(Json);

            // Top-level keys starting with "$" are dropped, while "Age$options" stays; the
            // remaining keys keep their JSON order.
            Assert.Equal(new[] { "Name", "Age", "Ratio", "Manager", "IsActive", "Tags", "Address", "Age$options" }, info.Properties.Select(p => p.Name));
            var byName = info.Properties.ToDictionary(p => p.Name);
            Assert.Equal(("String", "Alice"), (byName["Name"].Type, byName["Name"].Value));
            // A JSON integer is typed Int64 and its value is shown as "42".
            Assert.Equal(("Int64", "42"), (byName["Age"].Type, byName["Age"].Value));
            Assert.Equal("Double", byName["Ratio"].Type);
            // JSON null gets type "Object" and the value text "null".
            Assert.Equal(("Object", "null"), (byName["Manager"].Type, byName["Manager"].Value));
            // A boolean's value text is "True" with a capital T.
            Assert.Equal(("Boolean", "True"), (byName["IsActive"].Type, byName["IsActive"].Value));

            var tags = (ObjectViewModelProperty)byName["Tags"];
            // Array elements become children named by their index in brackets, "[0]" and "[1]".
            Assert.Equal(new[] { "[0]", "[1]" }, tags.Properties.Select(p => p.Name));
            // Mixed element kinds are allowed: the string "a" and the number 7 both become leaves.
            Assert.Equal(new[] { "a", "7" }, tags.Properties.Select(p => p.Value));

            var address = (ObjectViewModelProperty)byName["Address"];
            // The nested "$type" key is dropped too, leaving City and Zip.
            Assert.Equal(new[] { "City", "Zip" }, address.Properties.Select(p => p.Name));
            Assert.True(address.IsVisible);
        }

        /// <summary>
        /// A date inside an array or an object is a value kind the tree does not show; it is left
        /// out, and searching the tree still works.
        /// </summary>
        [Fact]
        public void DatesInsideArraysAndObjectsAreLeftOut()
        {
            // The constructor gets null; these tests only use ViewModelInfo, SearchText and
            // ShowOptionsNodes.
            var viewModel = new ViewModelInfoViewModel(null)
            {
                ViewModelInfo = new ViewModelInfoParser().ParseInfo(@"{ ""Dates"": [ ""2020-01-02T03:04:05"" ], ""Address"": { ""Since"": ""2020-01-02T03:04:05"", ""City"": ""Prague"" } }")
            };
            var properties = viewModel.ViewModelInfo.Properties.ToDictionary(p => p.Name);

            // The array's only element is a date, so the array node ends up with no children.
            Assert.Empty(((ObjectViewModelProperty)properties["Dates"]).Properties);
            // Inside an object, the date property "Since" is dropped and its sibling City kept.
            Assert.Equal(new[] { "City" }, ((ObjectViewModelProperty)properties["Address"]).Properties.Select(p => p.Name));

            // Lowercase "prague" still matches the value "Prague".
            viewModel.SearchText = "prague";
            Assert.True(Get(properties["Address"], "City").IsVisible);
        }

        /// <summary>
        /// A "$options" node starts hidden with its non-string leaves; the options switch of the
        /// view-model tab shows and hides it again.
        /// </summary>
        [Fact]
        public void OptionsNodesAreHiddenUntilTheOptionsSwitchIsOn()
        {
            var viewModel = new ViewModelInfoViewModel(null) { ViewModelInfo = new ViewModelInfoParser().ParseInfo(Json) };
            var options = viewModel.ViewModelInfo.Properties.Single(p => p.Name == "Age$options");

            // The options node starts hidden, and so does its boolean leaf, while its string leaf
            // Format starts visible.
            Assert.False(options.IsVisible);
            Assert.False(Get(options, "Required").IsVisible);
            Assert.True(Get(options, "Format").IsVisible);

            // Turning the switch on shows the node and its boolean leaf.
            viewModel.ShowOptionsNodes = true;
            Assert.True(options.IsVisible);
            Assert.True(Get(options, "Required").IsVisible);

            viewModel.ShowOptionsNodes = false;
            Assert.False(options.IsVisible);
        }

        /// <summary>
        /// Search keeps matches (by name or value, any case) and their ancestors visible and
        /// expands the ancestors; clearing it shows everything again.
        /// </summary>
        [Fact]
        public void SearchShowsMatchesWithTheirParents()
        {
            var viewModel = new ViewModelInfoViewModel(null) { ViewModelInfo = new ViewModelInfoParser().ParseInfo(Json) };
            var properties = viewModel.ViewModelInfo.Properties.ToDictionary(p => p.Name);
            var address = properties["Address"];

            // Only City's value matches, so City and its ancestor Address stay visible and
            // everything else is filtered.
            viewModel.SearchText = "prague";

            Assert.True(address.IsVisible);
            // The matching node's ancestor is expanded so the match can be seen.
            Assert.True(address.IsExpanded);
            Assert.True(Get(address, "City").IsVisible);
            // Zip's value 11000 does not contain "prague", so the sibling is hidden.
            Assert.False(Get(address, "Zip").IsVisible);
            Assert.False(properties["Name"].IsVisible);
            // Tags is hidden because neither its name nor its children "a" and "7" match.
            Assert.False(properties["Tags"].IsVisible);

            // An empty search text clears the filter.
            viewModel.SearchText = "";

            Assert.True(properties["Name"].IsVisible);
            Assert.True(Get(address, "Zip").IsVisible);
            // Clearing also collapses the ancestor that the search had expanded.
            Assert.False(address.IsExpanded);
        }
    }
}
