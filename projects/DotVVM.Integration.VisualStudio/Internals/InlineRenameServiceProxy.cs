/*
 * Public wrappers around Roslyn's inline rename service, exposed through MEF. The exported proxy
 * imports IInlineRenameService and starts a session for a document span. It wraps the result in
 * InlineRenameServiceSessionInfoProxy, which forwards CanRename and the error message and wraps
 * the session itself. InlineRenameSessionProxy then offers cancel and commit on that session.
 */
using System.ComponentModel.Composition;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Editor;
using Microsoft.CodeAnalysis.Text;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.Internals
{
    public interface IInlineRenameServiceProxy
    { 
        InlineRenameServiceSessionInfoProxy StartInlineSession(
            Document document,
            TextSpan triggerSpan,
            CancellationToken cancellationToken = default);
    }

    [Export(typeof(IInlineRenameServiceProxy))]
    internal class InlineRenameServiceProxy : IInlineRenameServiceProxy
    {
        /// <summary>
        /// Filled by MEF composition, so it stays null when the proxy is constructed directly.
        /// </summary>
        [Import]
        public IInlineRenameService InlineRenameService { get; set; }

        public InlineRenameServiceSessionInfoProxy StartInlineSession(
            Document document,
            TextSpan triggerSpan,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return new InlineRenameServiceSessionInfoProxy(InlineRenameService.StartInlineSession(document, triggerSpan, cancellationToken));
        }
    }

    public class InlineRenameServiceSessionInfoProxy
    {
        internal InlineRenameSessionInfo SessionInfo { get; }

        internal InlineRenameServiceSessionInfoProxy(InlineRenameSessionInfo sessionInfo)
        {
            SessionInfo = sessionInfo;
        }

        public bool CanRename => SessionInfo.CanRename;
        public string LocalizedErrorMessage => SessionInfo.LocalizedErrorMessage;
        /// <summary>
        /// Each read creates a new proxy object around the same underlying session.
        /// </summary>
        public InlineRenameSessionProxy Session => new InlineRenameSessionProxy(SessionInfo.Session);
    }

    public class InlineRenameSessionProxy
    {
        internal IInlineRenameSession Session { get; }

        internal InlineRenameSessionProxy(IInlineRenameSession session)
        {
            Session = session;
        }

        public void Cancel()
        {
            Session.Cancel();
        }

        /// <summary>
        /// Always passes CancellationToken.None, so a commit started here cannot be cancelled
        /// through this call.
        /// </summary>
        public Task CommitAsync(bool previewChanges = false)
        {
            return Session.CommitAsync(previewChanges, CancellationToken.None);
        }
    }
}
