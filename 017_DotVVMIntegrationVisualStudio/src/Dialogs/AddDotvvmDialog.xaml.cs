using System.Windows;

namespace DotVVM.Integration.VisualStudio.Dialogs
{
  /// <summary>
  /// Interaction logic for AddDotvvmDialog.xaml
  /// </summary>
	public partial class AddDotvvmDialog : Window
  {
    /// <summary>
    /// The dialog has no logic beyond what the XAML defines.
    /// </summary>
    public AddDotvvmDialog()
    {
      InitializeComponent();
    }
  }
}
