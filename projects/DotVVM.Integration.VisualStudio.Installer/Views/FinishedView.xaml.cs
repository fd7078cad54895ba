namespace DotVVM.Integration.VisualStudio.Installer.Views
{
    /// <summary>
    /// View of FinishedViewModel, found and bound by Caliburn's naming convention.
    /// </summary>
    public partial class FinishedView
    {
        public FinishedView()
        {
            InitializeComponent();
        }
    }
}
