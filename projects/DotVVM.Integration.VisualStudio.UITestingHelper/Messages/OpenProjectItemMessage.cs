/*
 * A request naming a project and a file path relative to that project.
 */
namespace DotVVM.Integration.VisualStudio.UITestingHelper.Messages
{
    public class OpenProjectItemMessage
    {
        public string ProjectName { get; set; }
        public string ProjectRelativeFileName { get; set; }
    }
}
