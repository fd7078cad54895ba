/*
 * An empty request; on the wire it is only its type name followed by {}.
 */
namespace DotVVM.Integration.VisualStudio.UITestingHelper.Messages
{
    public class GetCompletionSessionMessage
    {
    }
}
