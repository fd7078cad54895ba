namespace DotVVM.Integration.VisualStudio.Installer.Views
{
    /// <summary>
    /// View of DialogViewModel, found and bound by Caliburn's naming convention.
    /// </summary>
    public partial class DialogView
    {
        public DialogView()
        {
            InitializeComponent();
        }
    }
}
