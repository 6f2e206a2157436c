// Stand-in for Windows: local settings, which last between runs in one file, written when a value
// is set and read at start.
using System.IO;
using System.Runtime.Serialization;

namespace Windows.Storage
{
    public sealed class ApplicationDataContainer
    {
        /// <summary>
        /// Only string and int arrays are known extra types, so saving other array values throws
        /// here, where Windows accepts more types.
        /// </summary>
        static readonly DataContractSerializer m_serializer =
            new DataContractSerializer(typeof(ApplicationDataCompositeValue), new[] { typeof(string[]), typeof(int[]) });
        readonly string m_path;

        public ApplicationDataContainer(string path)
        {
            this.m_path = path;
            if (File.Exists(path))
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    this.Values = (ApplicationDataCompositeValue)m_serializer.ReadObject(stream);
                }
            }
            else
            {
                this.Values = new ApplicationDataCompositeValue();
            }
            this.Values.MapChanged += this.Save;
        }

        public ApplicationDataCompositeValue Values { get; }

        void Save()
        {
            using (FileStream stream = File.Create(this.m_path))
            {
                m_serializer.WriteObject(stream, this.Values);
            }
        }
    }
}
