/*
 * A message carrying one Name string, encoded as its type name plus JSON.
 */
namespace DotVVM.Integration.VisualStudio.UITestingHelper.Messages
{
    public class BuildProjectMessage
    {
        public string Name { get; set; }
    }
}
