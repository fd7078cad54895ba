using System;
using Microsoft.Html.Editor.Commands;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.Web.Editor.Services;

namespace DotVVM.Integration.VisualStudio.Testing
{
    /// <summary>
    /// Base for test message handlers. MessageType exposes T for exact-type routing, and every
    /// helper below works on whichever editor view is active at call time.
    /// </summary>
    public abstract class TestingServerMessageHandler<T> : ITestingServerMessageHandler
    {
        protected abstract object ProcessMessageCore(T message);

        public Type MessageType => typeof(T);

        public object ProcessMessage(object message)
        {
            // Throws InvalidCastException when the message is not a T.
            return ProcessMessageCore((T)message);
        }

        protected IOleCommandTarget GetOleCommandTarget()
        {
            IOleCommandTarget commandTarget;
            // commandTarget stays null if the view carries no IOleCommandTarget property.
            GetTextView().Properties.TryGetProperty(typeof(IOleCommandTarget), out commandTarget);
            return commandTarget;
        }

        protected HtmlMainController GetHtmlController()
        {
            return ServiceManager.GetService<HtmlMainController>(GetTextView());
        }

        protected IWpfTextView GetTextView()
        {
            return GetEditorAdaptersFactoryService().GetWpfTextView(GetVsTextView());
        }

        protected IVsTextView GetVsTextView()
        {
            var textManager = (IVsTextManager)Microsoft.VisualStudio.Shell.ServiceProvider.GlobalProvider.GetService(typeof(SVsTextManager));
            IVsTextView view;
            // 1 asks for the view that has focus. view is null when no editor is active, and the
            // helpers above then fail.
            textManager.GetActiveView(1, null, out view);
            return view;
        }

        protected IVsEditorAdaptersFactoryService GetEditorAdaptersFactoryService()
        {
            var componentModel = (IComponentModel)Microsoft.VisualStudio.Shell.ServiceProvider.GlobalProvider.GetService(typeof(SComponentModel));
            return componentModel.GetService<IVsEditorAdaptersFactoryService>();
        }
    }
}
