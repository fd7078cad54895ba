/*
 * Creates the root control of the diagnostics tool window.
 */
using DotVVM.Integration.VisualStudio.Diagnostics.Views;

namespace DotVVM.Integration.VisualStudio.Diagnostics.Services
{
    public interface IDiagnosticToolWindowService
    {
        DiagnosticsToolWindowControl CreateControl();
    }
}
