/*
 * Provides the Tools-Options page for the proxy settings. It loads them through
 * ProtectedProxyStorage and saves them the same way. While a panel is open, it is synced with
 * Options before saving and after loading.
 */
using System.Runtime.InteropServices;
using DotVVM.Integration.VisualStudio.Common.Options;
using DotVVM.Integration.VisualStudio.VSShared.ToolsOptions.Control;
using Microsoft.VisualStudio.Shell;

namespace DotVVM.Integration.VisualStudio.VSShared.ToolsOptions
{
    [Guid("7D32E078-4FFA-4FF5-8DDD-E5D44096A48E")]
    public class DotvvmProxyOptionsPage : DialogPage
    {
        public ProxyOptionsData Options { get; set; } = new ProxyOptionsData
        {
            Enabled = false,
            Url = "",
            Username = "",
            Password = ""
        };

        private readonly ProtectedProxyStorage storage = new ProtectedProxyStorage();
        private ProxyOptions window;

        protected override System.Windows.Forms.IWin32Window Window
        {
            get
            {
                window = new ProxyOptions
                {
                    OptionsPage = this
                };
                window.Initialize();
                return window;
            }
        }

        public override void LoadSettingsFromStorage()
        {
            // When nothing is stored, Options becomes a new ProxyOptionsData with its own defaults
            // rather than the values in the initializer.
            Options = ThreadHelper.JoinableTaskFactory.Run(async () => await storage.GetProxyOptions() ?? new ProxyOptionsData());

            if (window != null)
            {
                window.PullFromPage(Options);
            }
        }

        /// <summary>
        /// Moves the panel's values into Options before they are stored.
        /// </summary>
        public override void SaveSettingsToStorage()
        {
            if (window != null)
            {
                window.PushToPage(Options);
            }

            storage.StoreProxyOptionsData(Options);
        }
    }
}
