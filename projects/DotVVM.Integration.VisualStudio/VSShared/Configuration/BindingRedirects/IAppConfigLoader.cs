/*
 * Declares an internal, synchronous loader that turns project information into an
 * AppConfigConfiguration and is visible only inside this assembly.
 */
using DotVVM.Integration.VisualStudio.Configuration.BindingRedirects;
using DotVVM.Integration.VisualStudio.IO;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using static System.Environment;

namespace DotVVM.Integration.VisualStudio.VSShared.Configuration.BindingRedirects
{
    internal interface IAppConfigLoader
    {
        AppConfigConfiguration LoadConfiguration(ProjectInfo projectInfo);
    }
}
