namespace DotVVM.Integration.VisualStudio.Installer.Views
{
    /// <summary>
    /// View of InstalledProgramRequirementsViewModel, found and bound by Caliburn's naming convention.
    /// </summary>
    public partial class InstalledProgramRequirementsView
    {
        public InstalledProgramRequirementsView()
        {
            InitializeComponent();
        }
    }
}
