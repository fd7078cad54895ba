/*
 * Tests the project tree icons. FileIcons lists each node with its kind, followed by either
 * "(default)" or a moniker written as "guid:id".
 */
using Xunit;

namespace DotVVM.Integration.VisualStudio.Tests
{
    /// <summary>The icons the project tree gives a project's items through the package's tree properties provider.</summary>
    public class FileIconTests
    {
        [Fact]
        public void MarkupFilesGetTheirIconsAndOtherNodesKeepTheDefault()
        {
            // Opening a page loads the sample project into the workspace before the tree is read.
            Host.Open("Views/Default.dothtml");
            var lines = Host.Run(() => Host.Jobs.FileIcons(Host.ProjectDirectory));

            Assert.Contains("SampleWebApp [ProjectRoot] (default)", lines);
            Assert.Contains("Views [Folder] (default)", lines);
            // The three markup kinds, .dothtml, .dotmaster and .dotcontrol, share one moniker guid
            // and differ only by id: 0, 1 and 2.
            Assert.Contains("Views/Default.dothtml [ProjectItem] b4f22dc7-0395-4c14-9eba-f4050436f0cb:0", lines);
            Assert.Contains("Views/Site.dotmaster [ProjectItem] b4f22dc7-0395-4c14-9eba-f4050436f0cb:1", lines);
            Assert.Contains("Controls/TaskCounter.dotcontrol [ProjectItem] b4f22dc7-0395-4c14-9eba-f4050436f0cb:2", lines);
            // A C# item keeps the default icon, just like the project root and the folders.
            Assert.Contains("ViewModels/DefaultViewModel.cs [ProjectItem] (default)", lines);
        }
    }
}
