/*
 * Contract for requesting a login, which ILicenseFacade methods obtain through a factory delegate.
 */
namespace DotVVM.Integration.VisualStudio.Common.Licensing
{
    public interface ILoginProvider
    {
        bool RequestLogin();
    }
}
