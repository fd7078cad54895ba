/*
 * Visual Studio Tools Options page for compiler settings, backed by CompilerStorage and shown
 * through the CompilerOptions panel. Loading reads the stored options, falls back to all-enabled
 * defaults, and refreshes the panel if one exists. Saving first copies the panel's checkboxes into
 * Options and then stores them.
 */
using DotVVM.Integration.VisualStudio.Common.Options;
using DotVVM.Integration.VisualStudio.VSShared.ToolsOptions.Control;
using Microsoft.VisualStudio.Shell;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DotVVM.Integration.VisualStudio.VSShared.ToolsOptions
{
    /// <summary>
    /// This fixed Guid identifies the page to Visual Studio and must stay distinct from the proxy
    /// page's Guid.
    /// </summary>
    [Guid("7D32E078-4FFA-4FF5-8DDD-E5D44096A48F")]
    public class DotvvmCompilerOptionsPage : DialogPage
    {
        private readonly CompilerStorage storage = new CompilerStorage();
        private CompilerOptions window;
        public CompilerOptionsData Options { get; set; } = new CompilerOptionsData {
            Enabled = true,
            CheckViewsForErrors = true,
            ResolveConfiguration = true
        };

        protected override IWin32Window Window
        {
            get
            {
                // Each read of Window builds a new panel and replaces the stored reference, so
                // load and save act on the most recently created panel.
                window = new CompilerOptions
                {
                    OptionsPage = this
                };
                window.Initialize();
                return window;
            }
        }

        public override void LoadSettingsFromStorage() {
            // JoinableTaskFactory.Run blocks the caller until the async read completes, because
            // this override must return synchronously.
            Options = ThreadHelper.JoinableTaskFactory.Run(async () => {
                var data = await storage.GetCompilerOptions();
                if(data == null) {
                    data = new CompilerOptionsData {
                        Enabled = true,
                        CheckViewsForErrors = true,
                        ResolveConfiguration = true
                    };
                }
                return data;
            });
            if (window != null) {
                window.PullFromPage(Options);
            }
        }

        public override void SaveSettingsToStorage() {
            // If no panel has been created yet, Options is stored as it stands.
            if (window != null) {
                window.PushToPage(Options);
            }
            storage.StoreCompilerOptionsData(Options);
        }
    }
}
