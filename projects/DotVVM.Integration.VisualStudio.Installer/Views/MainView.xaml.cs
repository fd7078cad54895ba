namespace DotVVM.Integration.VisualStudio.Installer.Views
{
    /// <summary>
    /// View of MainViewModel, found and bound by Caliburn's naming convention.
    /// </summary>
    public partial class MainView
    {
        public MainView()
        {
            InitializeComponent();
        }
    }
}
