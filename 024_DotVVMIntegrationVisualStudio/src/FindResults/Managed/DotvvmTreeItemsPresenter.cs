/*
 * A MEF-exported presenter that hands DotVVM file entries to the LibraryManager, which lists them
 * as navigable items under the "DotVVM" label.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.VisualStudio.Shell;

namespace DotVVM.Integration.VisualStudio.FindResults.Managed
{
    [Export(typeof(IDotvvmTreeItemsPresenter))]
    public class DotvvmTreeItemsPresenter : IDotvvmTreeItemsPresenter
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly LibraryManager _manager;

        /// <summary>
        /// MEF calls this private constructor and supplies the Visual Studio service provider.
        /// </summary>
        [ImportingConstructor]
        private DotvvmTreeItemsPresenter(SVsServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
            // The direct cast throws if the service returns an object of another type.
            _manager = (LibraryManager)serviceProvider.GetService(typeof(LibraryManager));
        }

        public void DisplayResult(IEnumerable<DotvvmFileTreeItem> items)
        {
            // The items are converted to the base tree item type and materialized once into a list
            // before being passed on.
            _manager.PresentNavigableItems("DotVVM", items.Cast<AbstractTreeItem>().ToList());
        }
    }
}
