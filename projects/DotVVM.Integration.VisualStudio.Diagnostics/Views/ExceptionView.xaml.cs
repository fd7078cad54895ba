/*
 * Shows exception details and can open a file in an embedded editor.
 */
using System.Windows;
using System.Windows.Controls;
using DotVVM.Integration.VisualStudio.Diagnostics.ViewModels;

namespace DotVVM.Integration.VisualStudio.Diagnostics.Views
{
    /// <summary>
    /// Interaction logic for ExceptionView.xaml
    /// </summary>
    public partial class ExceptionView : UserControl, IViewWithEditor
    {
        public ExceptionView()
        {
            InitializeComponent();
        }
        public void ShowFile(string filePath)
        {
            // Unlike DiagnosticsViewModelControl, the result replaces the content even when it is
            // null.
            EditorControl.Content = DiagnosticsToolWindow.Current.RequestEditorControl(filePath);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Registers this view as the editor for an ExceptionViewModel DataContext.
            if (DataContext is ExceptionViewModel viewModel)
            {
                viewModel.EditorView = this;
            }
        }
    }
}
