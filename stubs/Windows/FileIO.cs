// Stand-in for Windows: reads a file's text.
using System.IO;
using System.Threading.Tasks;

namespace Windows.Storage
{
    public static class FileIO
    {
        public static Task<string> ReadTextAsync(StorageFile file)
        {
            return Task.FromResult(File.ReadAllText(file.Path));
        }
    }
}
