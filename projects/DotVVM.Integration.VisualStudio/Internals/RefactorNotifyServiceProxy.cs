/*
 * Exported as Roslyn's IRefactorNotifyService and forwards notices of global symbol renames to
 * every imported IRefactorNotifyServiceProxy. Before a rename, the handlers run one after another,
 * and the caller blocks until they finish. After a rename, the notice is accepted without any
 * handler being called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Editor;
using Microsoft.VisualStudio.Shell;

namespace DotVVM.Integration.VisualStudio.Internals
{
    public interface IRefactorNotifyServiceProxy
    {
        Task BeforeGlobalSymbolRenamedAsync(Workspace workspace, ISymbol symbol, string newName);
    }

    [Export(typeof(IRefactorNotifyService))]
    public class RefactorNotifyServiceProxy : IRefactorNotifyService
    {
        [ImportMany]
        public IEnumerable<IRefactorNotifyServiceProxy> Services { get; set; }

        /// <summary>
        /// Blocks the calling thread through JoinableTaskFactory.Run and awaits each service in
        /// import order. With no services it returns true. The first exception stops the loop, so
        /// later services are not called. The method then returns false when throwOnFailure is
        /// false, and otherwise lets the exception propagate.
        /// </summary>
        public bool TryOnBeforeGlobalSymbolRenamed(Workspace workspace, IEnumerable<DocumentId> changedDocumentIDs, ISymbol symbol, string newName, bool throwOnFailure)
        {
            return ThreadHelper.JoinableTaskFactory.Run(async () =>
            {
                try
                {
                    foreach (var service in Services)
                    {
                        await service.BeforeGlobalSymbolRenamedAsync(workspace, symbol, newName);
                    }
                }
                catch when (!throwOnFailure)
                {
                    return false;
                }

                return true;
            });
        }
        
        /// <summary>
        /// Always returns true without notifying any service.
        /// </summary>
        public bool TryOnAfterGlobalSymbolRenamed(Workspace workspace, IEnumerable<DocumentId> changedDocumentIDs, ISymbol symbol, string newName, bool throwOnFailure)
        {
            return true;
        }
    }
}
