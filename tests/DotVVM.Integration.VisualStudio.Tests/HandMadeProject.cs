using System.IO;
using DotVVM.Integration.VisualStudio.ExampleHost;

namespace DotVVM.Integration.VisualStudio.Tests
{
    /// <summary>
    /// A small web project written by hand (a page, its view model, and the serialized configuration the framework's
    /// compiler leaves in the project folder, with one script resource), opened into the tests' host next to the sample.
    /// </summary>
    public static class HandMadeProject
    {
        private static string directory;

        public static OpenDocument Open(string relativePath) => Host.Run(() =>
        {
            if (directory == null)
            {
                directory = Path.Combine(Host.Root, "HandApp");
                Host.WriteFile(directory, "ViewModels/PageViewModel.cs", "namespace HandApp.ViewModels\n{\n    public class PageViewModel\n    {\n        public string Title { get; set; }\n    }\n}\n");
                Host.WriteFile(directory, "Views/Page.dothtml", "@viewModel HandApp.ViewModels.PageViewModel, HandApp\n\n<html>\n<body>\n" +
                    "    <dot:Literal Text=\"{value: Title}\" />\n    <select><option value=\"1\">One</option></select>\n" +
                    "    <button type=\"submit\">Save</button>\n    <script src=\"~/Scripts/app.js\"></script>\n</body>\n</html>\n");
                Host.WriteFile(directory, "dotvvm_serialized_config.json.tmp", "{ \"config\": { \"markup\": { \"controls\": [ { \"tagPrefix\": \"dot\", \"namespace\": \"DotVVM.Framework.Controls\", \"assembly\": \"DotVVM.Framework\" } ] }, " +
                    "\"resources\": { \"scripts\": { \"app\": { \"location\": { \"filePath\": \"~/Scripts/app.js\" }, \"mimeType\": \"text/javascript\" } } } } }");
            }
            // Opened again when a test closed the solution (the UI-testing job's OpenSolution closes the one open).
            if (!System.Linq.Enumerable.Any(Host.Get().Workspace.CurrentSolution.Projects, p => p.FilePath == Path.Combine(directory, "HandApp.csproj")))
                WebProject.Open(Host.Get(), directory);
            return OpenDocument.Open(Host.Get(), Path.Combine(directory, relativePath));
        });

        public static string PathOf(string relativePath) => Path.Combine(directory, relativePath);
    }
}
