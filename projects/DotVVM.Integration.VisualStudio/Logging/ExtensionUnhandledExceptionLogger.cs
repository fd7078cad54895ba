/*
 * Exports an IExtensionErrorHandler through MEF so the editor has a handler for extension errors.
 * HandleError discards every error it receives.
 */
using Microsoft.VisualStudio.Text;
using System;
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.Logging
{
    [Export(typeof(IExtensionErrorHandler))]
    public class ExtensionUnhandledExceptionLogger : IExtensionErrorHandler
    {
        public void HandleError(object sender, Exception exception)
        {
        }
    }
}
