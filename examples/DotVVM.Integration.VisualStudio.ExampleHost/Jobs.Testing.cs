// The UI-testing job: the host keeps running, with the package's testing server listening, while a test process drives
// it through TestingClient (open a solution and a file, move the caret, read the buffer, send commands, read the
// completion session, build).
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    public sealed partial class Jobs
    {
        /// <summary>The address of the package's UI-testing server (fixed in its code).</summary>
        public const string TestingServerUrl = "http://localhost:64023/";

        /// <summary>
        /// Keeps the main thread's loop running, so that the testing server's messages are handled, until the stop task
        /// ends; then lists what the test process left open.
        /// </summary>
        public async Task<IList<string>> ServeAsync(Task stop)
        {
            await stop;
            var dte = host.Dte;
            return dte.Solution.Projects.Cast<EnvDTE.Project>().Select(p => "project " + p.FullName)
                .Concat(dte.OpenDocuments.Keys.Select(f => (dte.ActiveView?.FilePath == f ? "active " : "open ") + f))
                .ToList();
        }
    }
}
