namespace DotVVM.Integration.VisualStudio.Installer.Views.Popups
{
    /// <summary>
    /// View of FailedInfoViewModel, found and bound by Caliburn's naming convention.
    /// </summary>
    public partial class FailedInfoView
    {
        public FailedInfoView()
        {
            InitializeComponent();
        }
    }
}
