namespace DotVVM.Integration.VisualStudio.Installer.Views
{
    /// <summary>
    /// View of LoadingViewModel, found and bound by Caliburn's naming convention.
    /// </summary>
    public partial class LoadingView
    {
        public LoadingView()
        {
            InitializeComponent();
        }
    }
}
