/*
 * Writes a line of text to the editor. activatePrevPane defaults to true.
 */
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment
{
    public interface IEditorNotificationService
    {
        void WriteLine(string v, bool activatePrevPane = true);
    }
}
