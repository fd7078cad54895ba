/*
 * Declares one asynchronous operation over a project's information that returns only a Task, so
 * callers learn of completion or failure but receive no data back.
 */
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Common;
using DotVVM.Integration.VisualStudio.EditorCommands;
using DotVVM.Integration.VisualStudio.IO;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.ComponentModelHost;

namespace DotVVM.Integration.VisualStudio.Configuration.BindingRedirects
{
    public interface ICompilerBindingRedirectsFixer
    {
        Task FixCompilerBindingRedirectsAsync(ProjectInfo project);
    }
}
