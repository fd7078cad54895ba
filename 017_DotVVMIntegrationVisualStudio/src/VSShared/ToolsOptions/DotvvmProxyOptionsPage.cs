/*
 * Tools Options page for proxy settings, backed by ProtectedProxyStorage and shown through the
 * ProxyOptions panel. Loading reads the stored options and refreshes any existing panel, and
 * saving pushes the panel's values into Options before storing them.
 */
using DotVVM.Integration.VisualStudio.Common.Options;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DotVVM.Integration.VisualStudio.VSShared.ToolsOptions.Control;
using Microsoft.VisualStudio.Shell;

namespace DotVVM.Integration.VisualStudio.VSShared.ToolsOptions
{
    [Guid("7D32E078-4FFA-4FF5-8DDD-E5D44096A48E")]
    public class DotvvmProxyOptionsPage : DialogPage
    {
        private readonly ProtectedProxyStorage storage = new ProtectedProxyStorage();
        private ProxyOptions window;
        /// <summary>
        /// The initial value has the proxy off and empty strings; Port and BypassOnLocal keep
        /// whatever ProxyOptionsData gives them by default.
        /// </summary>
        public ProxyOptionsData Options { get; set; } = new ProxyOptionsData {
            Enabled = false,
            Url = "",
            Username = "",
            Password = ""
        };

        protected override IWin32Window Window
        {
            get
            {
                // A fresh panel is built on every read and replaces the reference used by load and
                // save.
                window = new ProxyOptions()
                {
                    OptionsPage = this
                };
                window.Initialize();
                return window;
            }
        }

        public override void LoadSettingsFromStorage() {
            Options = ThreadHelper.JoinableTaskFactory.Run(async () => {
                var data = await storage.GetProxyOptions();
                if(data == null) {
                    // A missing stored value yields a bare ProxyOptionsData with its own defaults,
                    // not the values set in the property initializer above.
                    data = new ProxyOptionsData();
                }
                return data;
            });
            if (window != null) {
                window.PullFromPage(Options);
            }
        }

        public override void SaveSettingsToStorage() {
            if (window != null) {
                window.PushToPage(Options);
            }
            // Runs even when no panel exists, storing Options as loaded or as initialized.
            storage.StoreProxyOptionsData(Options);
        }
    }
}
