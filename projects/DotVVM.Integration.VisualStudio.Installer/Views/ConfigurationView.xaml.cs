namespace DotVVM.Integration.VisualStudio.Installer.Views
{
    /// <summary>
    /// View of ConfigurationViewModel, found and bound by Caliburn's naming convention.
    /// </summary>
    public partial class ConfigurationView
    {
        public ConfigurationView()
        {
            InitializeComponent();
        }
    }
}
