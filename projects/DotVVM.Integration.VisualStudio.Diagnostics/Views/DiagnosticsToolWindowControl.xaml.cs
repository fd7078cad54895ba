/*
 * Root control of the diagnostics tool window; the view model given to the constructor becomes its
 * DataContext, so all XAML bindings resolve against it.
 */
using System.Windows.Controls;
using DotVVM.Integration.VisualStudio.Diagnostics.ViewModels;

namespace DotVVM.Integration.VisualStudio.Diagnostics.Views
{
    /// <summary>
    /// Interaction logic for DiagnosticsToolWindowControl.xaml
    /// </summary>
    public partial class DiagnosticsToolWindowControl : UserControl
    {
        public DiagnosticsToolWindowControl(DiagnosticsToolViewModel diagnosticsToolViewModel)
        {
            InitializeComponent();
            DataContext = diagnosticsToolViewModel;
        }
    }
}
