/*
 * Contract for an operation started by Execute and finished when its returned task completes.
 */
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.Installer.Executors
{
    public interface IAsyncExecutor
    {
        Task Execute();
    }
}
