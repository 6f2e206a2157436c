// Stand-in for Windows: a folder of the app's local data.
using System.IO;
using System.Threading.Tasks;

namespace Windows.Storage
{
    public sealed class StorageFolder
    {
        readonly string m_path;

        public StorageFolder(string path)
        {
            this.m_path = path;
        }

        /// <summary>
        /// Gives the file when it exists in this folder, else null.
        /// </summary>
        public Task<IStorageItem> TryGetItemAsync(string name)
        {
            string path = Path.Combine(this.m_path, name);
            return Task.FromResult<IStorageItem>(File.Exists(path) ? new StorageFile(path) : null);
        }
    }
}
