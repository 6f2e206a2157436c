// Stand-in for Windows: a file of the app's local data.
namespace Windows.Storage
{
    public interface IStorageItem
    {
    }

    public sealed class StorageFile : IStorageItem
    {
        public StorageFile(string path)
        {
            this.Path = path;
        }

        public string Path { get; }
    }
}
