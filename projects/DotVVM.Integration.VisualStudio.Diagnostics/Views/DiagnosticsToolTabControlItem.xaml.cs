/*
 * Code-behind for a tab item of the diagnostics tool window; it only loads its XAML.
 */
using System.Windows.Controls;

namespace DotVVM.Integration.VisualStudio.Diagnostics.Views
{
    /// <summary>
    /// Interaction logic for DiagnosticsToolTabControlItem.xaml
    /// </summary>
    public partial class DiagnosticsToolTabControlItem : UserControl
    {
        public DiagnosticsToolTabControlItem()
        {
            InitializeComponent();
        }
    }
}
