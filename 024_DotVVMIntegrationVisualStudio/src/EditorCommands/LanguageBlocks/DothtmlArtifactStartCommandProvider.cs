/*
 * Attaches a DothtmlArtifactStartCommand to each editable dothtml text view when the view is
 * created; GetOrCreateSingletonProperty keys the instance by its type in the view's property bag,
 * so a repeated notification for the same view reuses the existing command instead of creating
 * another.
 */
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.EditorCommands.LanguageBlocks
{
    [Export(typeof(IVsTextViewCreationListener))]
    [Name("Dotvvm Artifact Start Command Provider")]
    [ContentType("dothtml")]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    public class DothtmlArtifactStartCommandProvider : BaseHandlerProvider, IVsTextViewCreationListener
    {
        public override void VsTextViewCreatedCore(ITextView textView, IVsTextView textViewAdapter)
        {
            textView.Properties.GetOrCreateSingletonProperty(() =>
                new DothtmlArtifactStartCommand(textViewAdapter, textView, this));
        }
    }
}
