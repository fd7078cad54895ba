/*
 * Borderless base window.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace DotVVM.Integration.VisualStudio.Installer.Controls
{
    public class CustomWindow : Window
    {
        public CustomWindow()
        {
            // WindowStyle.None removes the standard title bar and border.
            this.WindowStyle = WindowStyle.None;
            this.BorderBrush = null;
        }
    }
}
