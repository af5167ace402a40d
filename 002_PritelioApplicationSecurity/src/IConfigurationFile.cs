/*
 * A configuration file that can be checked for existence, refreshed and opened as a stream.
 */
using System.IO;

namespace Pritelio.Application.Security
{
    public interface IConfigurationFile
    {
        bool Exists { get; }
        string FullName { get; }

        void Refresh();
        Stream Open(FileMode mode, FileAccess access, FileShare share);
    }
}
