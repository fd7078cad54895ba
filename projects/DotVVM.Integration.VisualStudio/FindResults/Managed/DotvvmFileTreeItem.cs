/*
 * Represents one DotVVM markup file as an entry in the find results list. The entry shows the
 * file's full path, and choosing it opens that file through the project system on the main thread.
 */
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.FindResults.Managed
{
    public class DotvvmFileTreeItem : AbstractTreeItem
    {
        /// <summary>
        /// This entry supplies the path that is displayed and opened.
        /// </summary>
        private readonly ProjectItemInfo projectItem;
        private readonly IProjectSystemService projectSystemService;
        private readonly IThreadingService threadingService;

        public DotvvmFileTreeItem(
            ProjectItemInfo projectItem,
            IProjectSystemService projectSystemService,
            IThreadingService threadingService) : base(Glyph.Intrinsic.GetGlyphIndex())
        {
            this.projectSystemService = projectSystemService;
            this.threadingService = threadingService;
            this.projectItem = projectItem;
            // The full path is the display text. The only other value shown is the fixed "DotVVM
            // markup file" label.
            this.SetDisplayProperties(projectItem.FullPath, 0, 0, 0, "", 0, null, "DotVVM markup file");
        }

        /// <summary>
        /// Blocks the caller until the open attempt finishes. It returns 0 even when the path is
        /// blank.
        /// </summary>
        public override int GoToSource()
        {
            // The work runs on the main thread because switching the active window goes through
            // the project system's UI.
            threadingService.RunBlockingOnMainThread(async () => 
            {
                if (string.IsNullOrWhiteSpace(this.projectItem.FullPath))
                    return;

                await this.projectSystemService.ChangeActiveWindowToAsync(this.projectItem.FullPath);
            });
            return 0;
        }

        public override bool CanGoToReference()
        {
            // Each file entry reports that it can navigate.
            return true;
        }
    }
}
