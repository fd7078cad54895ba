/*
 * Enables this template only when the wizard selects authentication or the CRUD sample, which are
 * the options whose generated code uses this DbContext.
 */
namespace DotVVM.Integration.VisualStudio.DotvvmWizard.Templates.Samples.AspNetCore.DAL
{
    public partial class StudentDbContext
    {
            public override bool AddToProject => ViewModel.AddAuthentication || ViewModel.AddCrud;
    }
}
