using System.IO;
using DotVVM.Integration.VisualStudio.ExampleHost;
using Xunit;

namespace DotVVM.Integration.VisualStudio.Tests
{
    /// <summary>A C# rename through Roslyn's inline rename reaches the bindings in the markup files.</summary>
    public class RenameTests
    {
        [Fact]
        public void RenamingAViewModelPropertyRenamesItsBindings()
        {
            var viewModel = Host.Open("ViewModels/SiteViewModel.cs");
            // The user setting, in the host's profile (once the host has it).
            Jobs.UseRenamingInDothtmlFiles();

            // public string Title { get; set; }
            var lines = Host.Run(() => Host.Jobs.RenameAsync(viewModel, 7, 23, "PageTitle"));

            var master = Path.Combine(Host.ProjectDirectory, "Views", "Site.dotmaster");
            Assert.Equal(new[] { master + ":7:     <title>{{value: PageTitle}}</title>", master + ":10:     <h1>{{value: PageTitle}}</h1>" }, lines);
        }
    }
}
