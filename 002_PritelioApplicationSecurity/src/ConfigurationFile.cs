using System.IO;

namespace Pritelio.Application.Security
{
    /// <summary>
    /// A configuration file on disk.
    /// </summary>
    public class ConfigurationFile : IConfigurationFile
    {
        private readonly FileInfo file;

        public ConfigurationFile(FileInfo file)
        {
            this.file = file;
        }

        /// <summary>
        /// FileInfo keeps Exists from its first read; call Refresh to see a file made or removed
        /// since.
        /// </summary>
        public bool Exists
        {
            get { return file.Exists; }
        }

        public string FullName
        {
            get { return file.FullName; }
        }

        public void Refresh()
        {
            file.Refresh();
        }

        public Stream Open(FileMode mode, FileAccess access, FileShare share)
        {
            return file.Open(mode, access, share);
        }
    }
}
