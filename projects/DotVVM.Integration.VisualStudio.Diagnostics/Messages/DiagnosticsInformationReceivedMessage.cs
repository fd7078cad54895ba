/*
 * Carries one DiagnosticsInformation instance; the reference is set once in the constructor and
 * exposed through a get-only property.
 */
namespace DotVVM.Integration.VisualStudio.Diagnostics.Messages
{
    using DotVVM.Framework.Diagnostics.Models;

    internal class DiagnosticsInformationReceivedMessage
    {
        public DiagnosticsInformationReceivedMessage(DiagnosticsInformation diagnosticsInformation)
        {
            DiagnosticsInformation = diagnosticsInformation;
        }

        public DiagnosticsInformation DiagnosticsInformation { get; }
    }
}
