/*
 * A find-results tree entry for one DotVVM markup file. It displays the file's explorer tree path
 * and, when activated, opens the file through the project system service.
 */
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using Microsoft.VisualStudio;

namespace DotVVM.Integration.VisualStudio.FindResults.Managed
{
    public class DotvvmFileTreeItem : AbstractTreeItem
    {
        private readonly ProjectItemInfo projectItem;
        private readonly IProjectSystemService projectSystemService;
        public string Path => projectItem.FullPath;
        
        /// <summary>
        /// The base class receives the glyph index of the intrinsic glyph, which is used as the
        /// entry's icon.
        /// </summary>
        public DotvvmFileTreeItem(ProjectItemInfo projectItem, IProjectSystemService projectSystemService) : base(GlyphExtensions.GetGlyphIndex(Glyph.Intrinsic))
        {
            this.projectSystemService = projectSystemService;
            this.projectItem = projectItem;
            // The explorer tree path is the visible text. The numeric and text positions are left
            // at zero or empty.
            SetDisplayProperties(projectItem.ExplorerTreePath.Value, 0, 0, 0, "", 0, null, "DotVVM markup file");
        }

        public override int GoToSource()
        {
            // Passing null along with the full path, the entry asks the service to make that file
            // the active window.
            projectSystemService.ChangeActiveWindowTo(projectItem.FullPath, null);
            // S_OK is returned whatever the window change did.
            return VSConstants.S_OK;
        }

        public override bool CanGoToReference()
        {
            // Navigation is always allowed for file entries.
            return true;
        }
    }
}
