/*
 * Holds a single settable BlockPath string and nothing else.
 */
namespace DotVVM.Integration.VisualStudio.Installer.ViewModels
{
    public class SupportedVSSKU
    {
        public string BlockPath { get; set; }
    }
}
