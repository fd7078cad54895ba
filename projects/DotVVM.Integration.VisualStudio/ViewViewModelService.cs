using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DotVVM.Framework.Binding;
using DotVVM.Integration.VisualStudio.DotvvmWizard;
using DotVVM.Integration.VisualStudio.Logging;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio
{
    // We can implement IViewViewModelService interface to enable extnesionsibilty by DotVVM wizard.
    // The ViewViewModelService implements the IViewViewModelService intrface and has to be exported!
    [Export(typeof(IViewViewModelService))]
    public class ViewViewModelService : IViewViewModelService
    {

        // This imports the dothtml contex provider.
        [Import]
        private DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionContextProvider contextProvider;

        // Gets the ViewModel type from the View's data context
        public async Task<ITypeSymbol> GetViewModelForViewAsync(string viewPath)
        {
            // Any failure, such as an unresolvable view, missing tree or missing data context, is
            // logged and returned as null. Wizard callers must handle a null symbol.
            try
            {
                var context = await contextProvider.GetContextUncachedAsync(viewPath);
                return context.TypeFinder.EnsureDesignTime((await context.DesignTimeTree.GetRootAsync()).DataContextTypeStack.DataContextType).Symbol;
            }
            catch (Exception ex)
            {
                ex.Log();
                return null;
            }
        }
    }
}
