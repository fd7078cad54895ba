/*
 * Opens files in Visual Studio's invisible editor and exposes them as editor views that can be
 * hosted in a WPF control. GetIVsTextView loads the file's text buffer, attaches it to a newly
 * created code window and returns that window's primary view. The other methods adapt that view to
 * its WPF view or host through the editor adapters service. The OLE service provider that the code
 * window needs is fetched once and cached.
 */
using System;
using DotVVM.Integration.VisualStudio.Internals;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using IServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace DotVVM.Integration.VisualStudio.Diagnostics.Services
{
    [System.ComponentModel.Composition.Export(typeof(IVsEditorFactoryService))]
    class VsEditorFactoryService : IVsEditorFactoryService
    {
        /// <summary>
        /// Stays null until OleServiceProvider finds a site; a null result is retried on the next
        /// access.
        /// </summary>
        private IServiceProvider cachedOleServiceProvider;
        private readonly IInvisibleEditorProvider invisibleEditorProvider;
        private readonly IVsEditorAdaptersFactoryService vsEditorAdaptersFactoryService;

        [System.ComponentModel.Composition.ImportingConstructor]
        public VsEditorFactoryService(IInvisibleEditorProvider invisibleEditorProvider, IVsEditorAdaptersFactoryService vsEditorAdaptersFactoryService)
        {
            this.invisibleEditorProvider = invisibleEditorProvider;
            this.vsEditorAdaptersFactoryService = vsEditorAdaptersFactoryService;
        }

        private IServiceProvider OleServiceProvider
        {
            get
            {
                if (cachedOleServiceProvider == null)
                {
                    var serviceProviderGuid = typeof(IServiceProvider).GUID;
                    ((IObjectWithSite)ServiceProvider.GlobalProvider).GetSite(ref serviceProviderGuid, out var sp);
                    try
                    {
                        if (sp != IntPtr.Zero)
                        {
                            cachedOleServiceProvider = (IServiceProvider)System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(sp);
                        }
                    }
                    finally
                    {
                        if (sp != IntPtr.Zero)
                        {
                            // GetSite handed back an added reference, and the runtime wrapper
                            // holds its own, so this one is released; this happens in finally so
                            // it is released even if wrapping throws.
                            System.Runtime.InteropServices.Marshal.Release(sp);
                        }
                    }
                }
                return cachedOleServiceProvider;
            }
        }

        public IVsTextView GetIVsTextView(string filePath, bool needsSave, bool needsUndoDisabled)
        {
            // needsSave and needsUndoDisabled are passed to the invisible editor provider
            // unchanged.
            var vsTextLines = this.invisibleEditorProvider.GetEditor(filePath, needsSave, needsUndoDisabled).VsTextLines;
            // Every call creates a new code window, so calling twice for one file gives two
            // separate views.
            var codeWindow = vsEditorAdaptersFactoryService.CreateVsCodeWindowAdapter(OleServiceProvider);
            codeWindow.SetBuffer(vsTextLines);
            codeWindow.GetPrimaryView(out var primaryView);
            return primaryView;
        }



        public IWpfTextView GetWpfTextView(string filePath, bool needsSave, bool needsUndoDisabled)
        {
            var ivsTextView = GetIVsTextView(filePath, needsSave, needsUndoDisabled);
            return GetWpfTextView(ivsTextView);
        }

        public IWpfTextView GetWpfTextView(IVsTextView ivsTextView)
        {
            return this.vsEditorAdaptersFactoryService.GetWpfTextView(ivsTextView);
        }

        public IWpfTextViewHost GetWpfTextViewHost(string filePath, bool needsSave, bool needsUndoDisabled)
        {
            var ivsTextView = GetIVsTextView(filePath, needsSave, needsUndoDisabled);
            return GetWpfTextViewHost(ivsTextView);
        }

        public IWpfTextViewHost GetWpfTextViewHost(IVsTextView ivsTextView)
        {
            return this.vsEditorAdaptersFactoryService.GetWpfTextViewHost(ivsTextView);
        }

        public VsEditorInformation GetVsEditor(string filePath, bool needsSave, bool needsUndoDisabled)
        {
            var ivsTextView = GetIVsTextView(filePath, needsSave, needsUndoDisabled);
            // Reuses the one view for the host, so VsTextView and WpfTextViewHost refer to the
            // same editor; calling the string overloads separately would build two.
            var wpfTextViewHost = GetWpfTextViewHost(ivsTextView);
            return new VsEditorInformation
            {
                VsTextView = ivsTextView,
                WpfTextViewHost = wpfTextViewHost
            };
        }
    }
}
