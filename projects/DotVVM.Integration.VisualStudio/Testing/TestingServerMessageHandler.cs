/*
 * Base class for test message handlers. T sets MessageType, which the testing server uses for
 * routing, and ProcessMessageAsync casts the incoming object to T before calling the subclass. The
 * protected helpers reach the active editor view and MEF services, switching to the UI thread
 * before using COM services.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using EnvDTE;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;

namespace DotVVM.Integration.VisualStudio.Testing
{
    public abstract class TestingServerMessageHandler<T> : ITestingServerMessageHandler
    {
        protected abstract Task<object> ProcessMessageCoreAsync(T message);

        public Type MessageType => typeof(T);

        public Task<object> ProcessMessageAsync(object message)
        {
            // A message that is not a T throws InvalidCastException here.
            return ProcessMessageCoreAsync((T)message);
        }

        protected async Task<IOleCommandTarget> GetOleCommandTargetAsync()
        {
            IOleCommandTarget commandTarget;
            (await GetTextViewAsync()).Properties.TryGetProperty(typeof(IOleCommandTarget), out commandTarget);
            return commandTarget;
        }

        protected async Task<IWpfTextView> GetTextViewAsync()
        {
            var adapters = await GetEditorAdaptersFactoryServiceAsync();
            // The adapters factory turns the active IVsTextView into its WPF text view.
            return adapters.GetWpfTextView(await GetVsTextViewAsync());
        }

        protected async Task<IVsTextView> GetVsTextViewAsync()
        {
            // IVsTextManager is a COM service used on the UI thread, so the switch comes first.
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            var textManager = (IVsTextManager)await AsyncServiceProvider.GlobalProvider.GetServiceAsync(typeof(SVsTextManager));
            IVsTextView view;
            // 1 requires the view to have focus and null accepts any buffer. When no focused view
            // exists, view stays null.
            textManager.GetActiveView(1, null, out view);
            return view;
        }

        protected Task<IVsEditorAdaptersFactoryService> GetEditorAdaptersFactoryServiceAsync() => GetMefExportAsync<IVsEditorAdaptersFactoryService>();

        /// <summary>
        /// The single export of TService from the IDE's MEF container.
        /// </summary>
        protected async Task<TService> GetMefExportAsync<TService>() where TService : class
        {
            var componentModel = (IComponentModel)await AsyncServiceProvider.GlobalProvider.GetServiceAsync(typeof(SComponentModel));
            return componentModel.GetService<TService>();
        }

        /// <summary>
        /// Every export of TService from the IDE's MEF container.
        /// </summary>
        protected async Task<IEnumerable<TService>> GetMefExportsAsync<TService>() where TService : class
        {
            var componentModel = (IComponentModel)await AsyncServiceProvider.GlobalProvider.GetServiceAsync(typeof(SComponentModel));
            return componentModel.GetExtensions<TService>();
        }

        protected async Task<Solution> GetDteSolutionAsync(IRawDTEProvider dteProvider)
        {
            var dte = await dteProvider.DteService.GetValueAsync();
            // The DTE object is awaited first, then the switch to the main thread happens before
            // its Solution property is read.
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            return dte.Solution;
        }
    }
}
