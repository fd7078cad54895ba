/*
 * Creates a path resolver bound to one application physical path.
 */
namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
	public interface IFilePathResolverProvider
    {
        IFilePathResolver Create(string applicationPhysicalPath);
    }
}
