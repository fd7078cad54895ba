/*
 * Provides the Tools-Options page that persists the compiler settings. Visual Studio calls Load
 * and Save on the page. Each of them syncs Options with the open panel, if there is one, and with
 * CompilerStorage.
 */
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Common.Options;
using DotVVM.Integration.VisualStudio.VSShared.ToolsOptions.Control;
using Microsoft.VisualStudio.Shell;

namespace DotVVM.Integration.VisualStudio.VSShared.ToolsOptions
{
    [Guid("7D32E078-4FFA-4FF5-8DDD-E5D44096A48F")]
    public class DotvvmCompilerOptionsPage : DialogPage
    {

        /// <summary>
        /// Defaults used until LoadSettingsFromStorage replaces them; they match the fallback in
        /// GetStoredOptionsAsync.
        /// </summary>
        public CompilerOptionsData Options { get; set; } = new CompilerOptionsData
        {
            Enabled = true,
            CheckViewsForErrors = true,
            ResolveConfiguration = true
        };

        private readonly CompilerStorage storage = new CompilerStorage();
        private CompilerOptions window;

        /// <summary>
        /// Each read builds a new panel, remembers it for Load and Save to sync with, and fills it
        /// from Options.
        /// </summary>
        protected override System.Windows.Forms.IWin32Window Window
        {
            get
            {
                window = new CompilerOptions
                {
                    OptionsPage = this
                };
                window.Initialize();
                return window;
            }
        }

        public override void LoadSettingsFromStorage()
        {
            // Blocks the calling thread until the async read finishes.
            Options = ThreadHelper.JoinableTaskFactory.Run(GetStoredOptionsAsync);

            if (window != null)
            {
                window.PullFromPage(Options);
            }
        }

        /// <summary>
        /// The stored options, or the same defaults as the initializer when nothing is stored; the
        /// compiler runs with these.
        /// </summary>
        public static async Task<CompilerOptionsData> GetStoredOptionsAsync() => await new CompilerStorage().GetCompilerOptions() ?? new CompilerOptionsData
        {
            Enabled = true,
            CheckViewsForErrors = true,
            ResolveConfiguration = true
        };

        /// <summary>
        /// Copies the panel's current values into Options first, so the stored data reflects what
        /// the user sees.
        /// </summary>
        public override void SaveSettingsToStorage()
        {
            if (window != null)
            {
                window.PushToPage(Options);
            }

            storage.StoreCompilerOptionsData(Options);
        }
    }
}
