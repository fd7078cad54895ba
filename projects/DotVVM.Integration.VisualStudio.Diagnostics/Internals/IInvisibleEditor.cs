/*
 * Declares a disposable editor handle that exposes a file's ITextBuffer and IVsTextLines, and a
 * provider that opens such a handle from a file path plus save and undo-disable flags.
 */
using System;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.TextManager.Interop;

namespace DotVVM.Integration.VisualStudio.Internals
{
    public interface IInvisibleEditor : IDisposable
    {
        ITextBuffer TextBuffer { get; }
        IVsTextLines VsTextLines { get; }
    }

    public interface IInvisibleEditorProvider
    {
        IInvisibleEditor GetEditor(string filePath, bool needsSave, bool needsUndoDisabled);
    }
}
