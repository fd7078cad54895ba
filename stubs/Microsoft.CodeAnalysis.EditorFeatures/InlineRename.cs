// Stand-in for Roslyn's editor rename types (Microsoft.CodeAnalysis.Editor: IInlineRenameService, IInlineRenameSession,
// InlineRenameSessionInfo, IRefactorNotifyService). A session finds the symbol under the trigger span; on commit it renames
// the symbol to ReplacementText with Roslyn's Renamer, tells the rename listeners first, and applies the new solution.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.FindSymbols;
using Microsoft.CodeAnalysis.Rename;
using Microsoft.CodeAnalysis.Text;

namespace Microsoft.CodeAnalysis.Editor
{
    public interface IRefactorNotifyService
    {
        bool TryOnBeforeGlobalSymbolRenamed(Workspace workspace, IEnumerable<DocumentId> changedDocumentIDs, ISymbol symbol, string newName, bool throwOnFailure);
        bool TryOnAfterGlobalSymbolRenamed(Workspace workspace, IEnumerable<DocumentId> changedDocumentIDs, ISymbol symbol, string newName, bool throwOnFailure);
    }

    public interface IInlineRenameSession
    {
        void Cancel();
        Task CommitAsync(bool previewChanges, CancellationToken cancellationToken);
    }

    public interface IInlineRenameService
    {
        InlineRenameSessionInfo StartInlineSession(Document document, TextSpan triggerSpan, CancellationToken cancellationToken);
        IInlineRenameSession ActiveSession { get; }
    }

    public sealed class InlineRenameSessionInfo
    {
        internal InlineRenameSessionInfo(string localizedErrorMessage) { LocalizedErrorMessage = localizedErrorMessage; }
        internal InlineRenameSessionInfo(IInlineRenameSession session) { Session = session; }

        public bool CanRename => Session != null;
        public string LocalizedErrorMessage { get; }
        public IInlineRenameSession Session { get; }
    }

    /// <summary>An inline rename of one symbol; the user's typing is <see cref="ReplacementText"/>.</summary>
    public sealed class InlineRenameSession : IInlineRenameSession
    {
        private readonly InlineRenameService service;

        internal InlineRenameSession(InlineRenameService service, Workspace workspace, ISymbol symbol)
        {
            this.service = service;
            Workspace = workspace;
            Symbol = symbol;
            ReplacementText = symbol.Name;
        }

        public Workspace Workspace { get; }
        public ISymbol Symbol { get; }
        public string ReplacementText { get; set; }
        public bool IsActive => service.ActiveSession == this;

        public void Cancel() => service.EndSession(this);

        /// <summary>
        /// previewChanges is ignored in this stub: the renamed solution is applied straight away,
        /// unlike Roslyn's session, which shows the changes for confirmation when previewChanges is
        /// true.
        /// </summary>
        public async Task CommitAsync(bool previewChanges, CancellationToken cancellationToken)
        {
            try
            {
                if (string.IsNullOrEmpty(ReplacementText) || ReplacementText == Symbol.Name)
                    return;
                var oldSolution = Workspace.CurrentSolution;
                var newSolution = await Renamer.RenameSymbolAsync(oldSolution, Symbol, new SymbolRenameOptions(), ReplacementText, cancellationToken).ConfigureAwait(false);
                var changed = newSolution.GetChanges(oldSolution).GetProjectChanges().SelectMany(p => p.GetChangedDocuments()).ToList();
                foreach (var listener in service.RefactorNotifyServices)
                {
                    if (!listener.TryOnBeforeGlobalSymbolRenamed(Workspace, changed, Symbol, ReplacementText, false))
                        return;
                }
                if (!Workspace.TryApplyChanges(newSolution))
                    throw new InvalidOperationException("The rename could not be applied to the workspace.");
                foreach (var listener in service.RefactorNotifyServices)
                    listener.TryOnAfterGlobalSymbolRenamed(Workspace, changed, Symbol, ReplacementText, false);
            }
            finally
            {
                service.EndSession(this);
            }
        }
    }

    [Export(typeof(IInlineRenameService))]
    public sealed class InlineRenameService : IInlineRenameService
    {
        [ImportMany]
        public IEnumerable<IRefactorNotifyService> RefactorNotifyServices { get; set; } = new IRefactorNotifyService[0];

        public IInlineRenameSession ActiveSession { get; private set; }

        public InlineRenameSessionInfo StartInlineSession(Document document, TextSpan triggerSpan, CancellationToken cancellationToken)
        {
            // A start while another session is active returns info carrying an error message in
            // this stub, unlike Roslyn's service, which throws InvalidOperationException with this
            // message.
            if (ActiveSession != null)
                return new InlineRenameSessionInfo("An active inline rename session is still active. Complete it before starting a new one.");
            // The service's contract is synchronous, so the lookups are waited for here.
#pragma warning disable VSTHRD002
            var model = document.GetSemanticModelAsync(cancellationToken).GetAwaiter().GetResult();
            var symbol = SymbolFinder.FindSymbolAtPositionAsync(model, triggerSpan.Start, document.Project.Solution.Workspace, cancellationToken).GetAwaiter().GetResult();
#pragma warning restore VSTHRD002
            if (symbol == null || !symbol.Locations.Any(l => l.IsInSource))
                return new InlineRenameSessionInfo("You must rename an identifier.");
            var session = new InlineRenameSession(this, document.Project.Solution.Workspace, symbol);
            ActiveSession = session;
            return new InlineRenameSessionInfo(session);
        }

        internal void EndSession(InlineRenameSession session)
        {
            if (ActiveSession == session)
                ActiveSession = null;
        }
    }
}
