using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Text;

namespace DotVVM.Integration.VisualStudio.FindResults.Managed
{
    /// <summary>
    /// Works with IVsFindResults2 to make and show tool window tree.
    /// </summary>
    public interface IDotvvmTreeItemsPresenter
    {
        /// <summary>
        /// Displays a whole result set at once; the task completes when presentation is done.
        /// </summary>
        Task DisplayResultAsync(IEnumerable<DotvvmFileTreeItem> items);
    }
}
