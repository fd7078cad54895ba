/*
 * Records text buffer changes and exposes an InputChanged event for subscribers.
 */
using System;
using Microsoft.VisualStudio.Text;

namespace DotVVM.Integration.VisualStudio.ErrorTagging
{
    public interface IInputNotificationService
    {
        void RegisterChange(ITextBuffer textBuffer);

        event EventHandler InputChanged;
    }
}
