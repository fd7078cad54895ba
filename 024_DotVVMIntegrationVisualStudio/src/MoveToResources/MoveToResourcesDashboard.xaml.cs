/*
 * Shows the move-to-resources dialog bound to the given view model. It opens with the resource key
 * box fully selected and focused, so typing replaces the suggested key.
 */
using System.Windows;

namespace DotVVM.Integration.VisualStudio.MoveToResources
{
    /// <summary>
    /// Interaction logic for MoveToResourcesDashboard.xaml
    /// </summary>
    public partial class MoveToResourcesDashboard : Window
    {
        public DashboardViewModel ViewModel { get; }

        public MoveToResourcesDashboard(DashboardViewModel viewModel)
        {
            ViewModel = viewModel;
            this.DataContext = viewModel;
            InitializeComponent();
            // This has to follow InitializeComponent, which creates resourceKeyTextBox.
            resourceKeyTextBox.SelectAll();
            resourceKeyTextBox.Focus();
        }
    }
}
