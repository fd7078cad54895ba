/*
 * Enables this template when CRUD or authentication is chosen; the bool | reads both flags but
 * gives the same result as ||.
 */
namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.AspNetCore.Resources {
    public partial class Texts_Designer
    {
            public override bool AddToProject => ViewModel.AddCrud | ViewModel.AddAuthentication;
    }
}
