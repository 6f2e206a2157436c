// Stand-in for Windows: the app's local data, kept in the working directory.
using System.IO;

namespace Windows.Storage
{
    public sealed class ApplicationData
    {
        const string SETTINGS_FILE_NAME = "LocalSettings.xml";

        ApplicationData()
        {
            string folder = Directory.GetCurrentDirectory();
            this.LocalFolder = new StorageFolder(folder);
            // Windows keeps settings apart from the local folder; here they share it.
            this.LocalSettings = new ApplicationDataContainer(Path.Combine(folder, SETTINGS_FILE_NAME));
        }

        public static ApplicationData Current { get; } = new ApplicationData();

        public StorageFolder LocalFolder { get; }

        public ApplicationDataContainer LocalSettings { get; }
    }
}
