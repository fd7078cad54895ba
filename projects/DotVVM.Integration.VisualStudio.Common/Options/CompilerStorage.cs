using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.Configuration.Environment;

namespace DotVVM.Integration.VisualStudio.Common.Options
{
    /// <summary>
    /// The compiler options kept in the profile's compiler file; null when nothing is stored.
    /// </summary>
    public class CompilerStorage : BaseProtectedJsonStorage
    {
        private static string CompilerOptionsPath => EnvironmentConfiguration.Instance.GetPaths().CompilerOptionsPath;

        public async Task<CompilerOptionsData> GetCompilerOptions() => await LoadObjectAsync<CompilerOptionsData>(CompilerOptionsPath);

        public void StoreCompilerOptionsData(CompilerOptionsData options) => StoreObject(CompilerOptionsPath, options);
    }
}
