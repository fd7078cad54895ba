using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Common.Helpers;
using DotVVM.Integration.VisualStudio.Configuration;
using Newtonsoft.Json;

namespace DotVVM.Integration.VisualStudio.Common.Licensing
{
    /// <summary>
    /// Keeps objects as JSON files protected for the current user (ProtectedData with the entropy of the
    /// storage, EntropyProvider's unless a derived storage gives its own), so the files cannot be read as
    /// plain text. A missing file loads as default(T).
    /// </summary>
    public abstract class BaseProtectedJsonStorage
    {
        private readonly FileManager fileManager = new FileManager();

        public virtual byte[] Entropy => EntropyProvider.GetEntropy();

        protected void StoreObject(string path, object value)
        {
            var json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
            fileManager.WriteAllBytes(path, ProtectedData.Protect(json, Entropy, DataProtectionScope.CurrentUser));
        }

        protected async Task<T> LoadObjectAsync<T>(string path)
        {
            if (!fileManager.Exists(path))
            {
                return default(T);
            }

            byte[] protectedData;
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, true))
            using (var buffer = new MemoryStream())
            {
                await stream.CopyToAsync(buffer);
                protectedData = buffer.ToArray();
            }

            var json = ProtectedData.Unprotect(protectedData, Entropy, DataProtectionScope.CurrentUser);
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(json));
        }

        protected void DeleteIfExists(string path)
        {
            fileManager.DeleteIfExists(path);
        }
    }
}
