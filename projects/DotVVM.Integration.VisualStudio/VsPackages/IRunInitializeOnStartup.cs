/*
 * Startup initialization hook that receives the package instance.
 */
namespace DotVVM.Integration.VisualStudio.VsPackages
{
    public interface IRunInitializeOnStartup
    {
        void Initialize(DotvvmPackage package);
    }
}
