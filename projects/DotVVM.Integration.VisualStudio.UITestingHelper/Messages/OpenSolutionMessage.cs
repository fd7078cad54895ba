/*
 * A request carrying one FileName string, encoded as its type name plus JSON.
 */
namespace DotVVM.Integration.VisualStudio.UITestingHelper.Messages
{
    public class OpenSolutionMessage
    {
        public string FileName { get; set; }
    }
}
