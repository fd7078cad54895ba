/*
 * Shows view model details and, on request, a file in an embedded editor control.
 */
using System.Windows;
using System.Windows.Controls;
using DotVVM.Integration.VisualStudio.Diagnostics.ViewModels.ViewModel;

namespace DotVVM.Integration.VisualStudio.Diagnostics.Views
{


    /// <summary>
    /// Interaction logic for DiagnosticsViewModelControl.xaml
    /// </summary>
    public partial class DiagnosticsViewModelControl : UserControl, IViewWithEditor
    {
        private Control editorControlContent;

        public DiagnosticsViewModelControl()
        {
            InitializeComponent();
            // Each time a ViewModelInfoViewModel becomes the DataContext, it gets this control as
            // its EditorView, so the view model can ask it to show a file.
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if (DataContext is ViewModelInfoViewModel viewModel)
            {
                viewModel.EditorView = this;
            }
        }


        public void ShowFile(string text)
        {
            editorControlContent = DiagnosticsToolWindow.Current.RequestEditorControl(text);
            // A null result leaves the previous editor in place.
            if (editorControlContent != null)
            {
                EditorControl.Content = editorControlContent;
            }
        }
    }
}
