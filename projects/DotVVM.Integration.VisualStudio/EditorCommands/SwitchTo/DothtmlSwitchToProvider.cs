/*
 * Attaches a DothtmlSwitchToCommand to each interactive C# or dothtml text view when that view is
 * created. The command reaches the shared, imported DothtmlSwitchToService through this provider.
 * The command is stored as a singleton view property, so each view gets one instance.
 */
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases;
using Microsoft.VisualStudio;

namespace DotVVM.Integration.VisualStudio.EditorCommands.SwitchTo
{
    [Export(typeof(IVsTextViewCreationListener))]
    [Name("Dotvvm Editor Switch Handler Register")]
    [ContentType("CSharp")]
    [ContentType("dothtml")]
    [TextViewRole(PredefinedTextViewRoles.Interactive)]
    public class DothtmlSwitchToProvider : BaseHandlerProvider
    {
        public DothtmlSwitchToService DothtmlSwitchToService { get; set; }

        [ImportingConstructor]
        public DothtmlSwitchToProvider(DothtmlSwitchToService service)
        {
            this.DothtmlSwitchToService = service;
        }

        public override void VsTextViewCreatedCore(ITextView textView, IVsTextView textViewAdapter)
        {
            textView.Properties.GetOrCreateSingletonProperty(() => new DothtmlSwitchToCommand(textViewAdapter, textView, this));
        }
    }
}
