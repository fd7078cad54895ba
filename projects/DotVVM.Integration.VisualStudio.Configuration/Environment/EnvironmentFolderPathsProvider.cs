/*
 * Resolves special folders through System.Environment, giving the paths class the real per-user
 * locations.
 */
namespace DotVVM.Integration.VisualStudio.Configuration.Environment{
	public class EnvironmentFolderPathsProvider : IEnvironmentFolderPathsProvider{
		public string GetFolderPath(System.Environment.SpecialFolder specialFolder){
			return System.Environment.GetFolderPath(specialFolder);
		}
	}
}
