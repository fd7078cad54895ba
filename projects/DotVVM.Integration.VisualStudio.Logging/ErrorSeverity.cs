/*
 * Defines five severity levels for trace messages, numbered upward from Verbose to Critical.
 */
namespace DotVVM.Integration.VisualStudio.Logging
{
    public enum ErrorSeverity
    {
        Verbose,
        Information,
        Warning,
        Error,
        Critical
    }

}
