using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.Configuration
{
    /// <summary>
    /// Metadata of the exported configuration JSON providers: their [Name] and [Order], by which
    /// they are sorted.
    /// </summary>
    public interface IConfigurationJsonProviderMetadata : IOrderable
    {
    }
}
