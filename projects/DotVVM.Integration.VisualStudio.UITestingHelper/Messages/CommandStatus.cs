/*
 * Bit values for a command's state; SupportedAndEnabled is Supported | Enabled, which equals 3.
 */
namespace DotVVM.Integration.VisualStudio.UITestingHelper.Messages
{
    public enum CommandStatus : int
    {
        NotSupported = 0,
        Supported = 1,
        Enabled = 2,
        SupportedAndEnabled = Supported | Enabled,
        Latched = 4,
        Invisible = 8
    }
}
