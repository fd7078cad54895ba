/*
 * Builds Visual Studio editor views for files: the string overloads load the file and create a
 * fresh view, the IVsTextView overloads adapt an existing view, and GetVsEditor returns a view and
 * its WPF host together.
 */
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;

namespace DotVVM.Integration.VisualStudio.Diagnostics.Services
{
    public interface IVsEditorFactoryService
    {
        IVsTextView GetIVsTextView(string filePath, bool needsSave = false, bool needsUndoDisabled = false);

        IWpfTextView GetWpfTextView(string filePath, bool needsSave = false, bool needsUndoDisabled = false);

        IWpfTextView GetWpfTextView(IVsTextView ivsTextView);

        IWpfTextViewHost GetWpfTextViewHost(string filePath, bool needsSave = false, bool needsUndoDisabled = false);

        IWpfTextViewHost GetWpfTextViewHost(IVsTextView ivsTextView);

        VsEditorInformation GetVsEditor(string filePath, bool needsSave = false, bool needsUndoDisabled = false);
    }
}
