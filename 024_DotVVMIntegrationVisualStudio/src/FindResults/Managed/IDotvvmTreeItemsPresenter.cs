/*
 * Receives dothtml file tree items to display as results.
 */
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.FindResults.Managed
{
    public interface IDotvvmTreeItemsPresenter
    {
        void DisplayResult(IEnumerable<DotvvmFileTreeItem> items);
    }
}
