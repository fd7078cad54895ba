/*
 * How to treat a missing registry key: create it, throw, or return null.
 */
namespace DotVVM.Integration.VisualStudio.Installer.Helpers
{
    public enum RegistryKeyStrategy
    {
        CreateIfNotExists,
        ThrowIfNotExists,
        ReturnNullIfNotExists
    }
}
