using System;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text;

namespace DotVVM.Integration.VisualStudio.ErrorTagging
{
    /// <summary>
    /// Shared, so every tagger listens to the same InputChanged event. Each buffer is watched once,
    /// however many times it is registered.
    /// </summary>
    [Export(typeof(IInputNotificationService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class InputNotificationService : IInputNotificationService
    {
        private static readonly object RegisteredKey = new object();

        public event EventHandler InputChanged;

        public void RegisterChange(ITextBuffer textBuffer)
        {
            if (textBuffer.Properties.ContainsProperty(RegisteredKey))
            {
                return;
            }
            textBuffer.Properties.AddProperty(RegisteredKey, true);
            textBuffer.Changed += (sender, args) => InputChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
