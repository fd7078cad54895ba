/*
 * Writes one line of text, and activatePrevPane is true unless the caller passes false.
 */
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment
{
    public interface IEditorNotificationService
    {
        void WriteLine(string v, bool activatePrevPane = true);
    }
}
