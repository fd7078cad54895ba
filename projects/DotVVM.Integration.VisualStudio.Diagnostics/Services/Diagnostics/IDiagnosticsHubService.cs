/*
 * Starts and stops the hub that receives diagnostics reports.
 */
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.Diagnostics.Services.Diagnostics
{
    public interface IDiagnosticsHubService
    {
        Task Start();

        void Stop();
    }
}
