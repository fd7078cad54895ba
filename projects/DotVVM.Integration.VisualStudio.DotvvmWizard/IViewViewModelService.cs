/*
 * Contract for asynchronously resolving a view's path to its view model's Roslyn type symbol,
 * which may be null.
 */
using Microsoft.CodeAnalysis;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.DotvvmWizard
{
    public interface IViewViewModelService
    {
        Task<ITypeSymbol?> GetViewModelForViewAsync(string viewPath);
    }
}
