/*
 * Provides the code-behind for a WPF options control; its constructor only loads the XAML-defined
 * content.
 */
using System.Windows.Controls;
using Microsoft.VisualStudio.PlatformUI;

namespace DotVVM.Integration.VisualStudio.VSShared.ToolsOptions
{
    public sealed partial class NewOptionsPage : UserControl
    {
        public NewOptionsPage()
        {
            InitializeComponent();
        }
    }
}
