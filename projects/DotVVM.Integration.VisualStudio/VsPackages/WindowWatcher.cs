/*
 * Exported through MEF as a startup initializer. It visits every open WPF window of the
 * application and marks each one with an attached flag so that it is processed once. Each
 * processed window gets a Deactivated handler that rescans all windows, and that is how windows
 * opened later are picked up. For the extension manager window, reflection replaces the installed
 * provider's manager field with a FakeVsExtensionManager whose uninstall callback consults the
 * imported lifecycle listeners.
 */
using System;
using System.Windows;
using System.ComponentModel.Composition;
using System.Linq;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils;
using Microsoft.VisualStudio.ExtensionManager;
using Microsoft.VisualStudio.ExtensionManager.UI;
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.VsPackages
{
    [Export(typeof(IRunInitializeOnStartup))]
    public class WindowWatcher : IRunInitializeOnStartup
    {
        /// <summary>
        /// The uninstall callback combines these with All. Removal proceeds only if every listener
        /// returns true, and it stops at the first false. With no listeners, All returns true.
        /// </summary>
        [ImportMany]
        private IEnumerable<IExtensionLifecycleEvents> events;

        public void Initialize(DotvvmPackage package)
        {
            foreach (var w in Application.Current.Windows)
            {
                NewWindow((Window)w);
            }
        }

        private void NewWindow(Window window)
        {
            // Without this flag, every rescan would attach another Deactivated handler and wrap
            // the extension manager again.
            if (GetIsWindowTouchedByHackyDotvvmExtension(window)) return;
            SetIsWindowTouchedByHackyDotvvmExtension(window, true);

            window.Deactivated += W_Deactivated;
            if (window is ExtensionManagerWindow extManagerWindow)
            {
                var provider = ReflectionHelper.GetFieldValue(extManagerWindow, "installedProvider");
                var realExtManager = ReflectionHelper.GetPropertyValue(provider, "ExtensionManager");
                // The fake is built from the current manager, then written back into the same
                // provider object.
                ReflectionHelper.SetField(provider, "_extensionManager", new FakeVsExtensionManager((IVsExtensionManager)realExtManager, extension => events.All(e => e.Uninstall(extension))));
            }
        }

        public static readonly DependencyProperty IsWindowTouchedByHackyDotvvmExtensionProperty = DependencyProperty.RegisterAttached("IsWindowTouchedByHackyDotvvmExtension", typeof(bool), typeof(WindowWatcher), new PropertyMetadata(false));

        public static bool GetIsWindowTouchedByHackyDotvvmExtension(DependencyObject obj) => (bool)obj.GetValue(IsWindowTouchedByHackyDotvvmExtensionProperty);
        public static void SetIsWindowTouchedByHackyDotvvmExtension(DependencyObject obj, bool value) => obj.SetValue(IsWindowTouchedByHackyDotvvmExtensionProperty, value);

        private void W_Deactivated(object sender, EventArgs e)
        {
            // Any window losing focus triggers a full rescan. Already-flagged windows return
            // immediately, so only newly opened windows get processed.
            foreach (var w in Application.Current.Windows)
            {
                NewWindow((Window)w);
            }
        }
    }
}
