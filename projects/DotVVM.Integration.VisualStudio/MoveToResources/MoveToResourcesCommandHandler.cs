/*
 * Handles the editor command with id 32 in the context-menu button group by starting the
 * move-to-resources dialog through the provider's controller for this view.
 */
using System.Threading.Tasks;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.Commands;

namespace DotVVM.Integration.VisualStudio.MoveToResources
{
    public class MoveToResourcesCommandHandler : BaseCommandTarget
    {
        public override System.Guid CommandGroupId => PackageGuids.ContextMenuButtonsGuid;
        public MoveToResourcesCommandProvider Provider { get; }
        /// <summary>
        /// The same id is matched in ExecuteAsync, so the two must change together.
        /// </summary>
        public override uint[] CommandIds { get; } = new uint[] {32u};

        public MoveToResourcesCommandHandler(IVsTextView textViewAdapter /* may be null */, ITextView textView,
            MoveToResourcesCommandProvider provider) : base(textViewAdapter, textView, provider)
        {
            Provider = provider;
        }

        protected override async Task<bool> ExecuteAsync(uint nCmdId, uint nCmdexecopt, nint pvaIn, nint pvaOut,
            NextIOleCommandTarget nextCommandTarget)
        {
            switch (nCmdId)
            {
                case 32u:
                    // The await completes only after the modal dialog closes, because the
                    // controller shows the dialog with ShowDialog.
                    await Provider.Controller.StartAsync(TextView);
                    // True marks the command as handled; other ids return false.
                    return true;
                default:
                    return false;
            }
        }
    }
}
