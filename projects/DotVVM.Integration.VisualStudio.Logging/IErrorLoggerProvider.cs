/*
 * Declares a single method through which callers obtain an IDotvvmErrorLogger.
 */
namespace DotVVM.Integration.VisualStudio.Logging
{
    public interface IErrorLoggerProvider
    {
        IDotvvmErrorLogger GetLogger();
    }

}
