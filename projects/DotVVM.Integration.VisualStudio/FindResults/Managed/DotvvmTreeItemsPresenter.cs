/*
 * Sends file result items to the find results list through a LibraryManager that is fetched from
 * the global service provider the first time it is needed.
 */
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Threading;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.FindResults.Managed
{
    [Export(typeof(IDotvvmTreeItemsPresenter))]
    public class DotvvmTreeItemsPresenter : IDotvvmTreeItemsPresenter
    {
        /// <summary>
        /// The manager is looked up only once, on the first call to DisplayResultAsync, and that
        /// lookup runs through the joinable task factory.
        /// </summary>
        private readonly AsyncLazy<LibraryManager> _managerLazy;

        private DotvvmTreeItemsPresenter() 
        {
            this._managerLazy = new AsyncLazy<LibraryManager>(GetLibraryManagerAsync, ThreadHelper.JoinableTaskFactory);
        }

        public async Task DisplayResultAsync(IEnumerable<DotvvmFileTreeItem> items)
        {
            var manager = await _managerLazy.GetValueAsync();
            // Results are always shown under the title "DotVVM". The title is also used as the
            // search name.
            await manager.PresentNavigableItemsAsync("DotVVM", items.Cast<AbstractTreeItem>().ToList());
        }

        private async Task<LibraryManager> GetLibraryManagerAsync()
        {
            // The manager is requested by its own type as the service key, and the result is cast
            // back to LibraryManager.
            return (LibraryManager)await AsyncServiceProvider.GlobalProvider.GetServiceAsync(typeof(LibraryManager));
        }
    }
}
