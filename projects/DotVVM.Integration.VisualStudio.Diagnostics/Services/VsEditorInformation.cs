namespace DotVVM.Integration.VisualStudio.Diagnostics.Services
{
    using Microsoft.VisualStudio.Text.Editor;
    using Microsoft.VisualStudio.TextManager.Interop;

    /// <summary>
    /// A text view and the WPF host built from that same view (see IVsEditorFactoryService.GetVsEditor).
    /// </summary>
    public class VsEditorInformation
    {
        public IVsTextView VsTextView { get; set; }

        public IWpfTextViewHost WpfTextViewHost { get; set; }
    }
}
