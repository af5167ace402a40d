using System.Diagnostics;
using System.IO;
using System.Reflection;
using Pritelio.Application.Security;

namespace Pritelio.Atlanta
{
    public static class Program
    {
        public static class ProgramVersionInfo
        {
            /// <summary>
            /// The file of the program that was started, or null when it can't be told.
            /// </summary>
            public static FileInfo StartupExe
            {
                get
                {
                    var entryAssembly = Assembly.GetEntryAssembly();
                    if (entryAssembly == null || string.IsNullOrEmpty(entryAssembly.Location))
                        return null;
                    return new FileInfo(entryAssembly.Location);
                }
            }
        }

        public class ApplicationDataFolder
        {
            /// <summary>
            /// This program's folder in the common application data.
            /// </summary>
            public DirectoryInfo CommonApplicationData
            {
                get
                {
                    var startupExe = ProgramVersionInfo.StartupExe;
                    var programName = startupExe != null
                        ? Path.GetFileNameWithoutExtension(startupExe.Name)
                        : Process.GetCurrentProcess().ProcessName;
                    return NetworkDongleFileInstall.ProgramCommonApplicationDataFolder(programName);
                }
            }
        }
    }
}
