/*
 * Three .NET versions with explicit numeric values 0, 1 and 2.
 */
namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Dialogs
{
    public enum NetCoreVersion
    {
        Net80 = 0,
        Net90 = 1,
        Net100 = 2
    }
}
