/*
 * Writes the network key configuration that points the Hasp runtime at a license server, and tests
 * a server address with it. WriteConfigurationFile produces the text after cleaning the address
 * through Sanitize. CopyNetworkDongleFiles writes that text as nethasp.ini into a folder.
 * IsDongleAvailable writes it to a temporary file, hands that file to a NetHasp and checks one
 * product.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Pritelio.Application.Security
{
    using Unity;

    public static class NetworkDongleFileInstall
    {
        //The same folder name is used in every application, so we have to be careful
        //to name the subfolders according to the process name.

        public static DirectoryInfo ProgramCommonApplicationDataFolder(string programName)
        {
            // The path is common application data, then a fixed vendor folder, then programName.
            // The folder is not created here.
            var common = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pritelio Dynamics");
            var folder = System.IO.Path.Combine(common, programName);
            return new DirectoryInfo(folder);
        }

        public static void CopyNetworkDongleFiles(DirectoryInfo installDir, string ipAddress)
        {
            if (!installDir.Exists)
                installDir.Create();
            var falcky = new FileInfo(Path.Combine(installDir.FullName, "nethasp.ini"));
            // FileMode.Create in WriteNethaspFile replaces any existing file. Access and I/O
            // errors become SecurityFileException.
            WriteNethaspFile(falcky, ipAddress);
        }

        private static void WriteNethaspFile(FileInfo destFile, string ipAddress)
        {
            try
            {
                using (var nethaspfile = destFile.Open(FileMode.Create, FileAccess.Write))
                using (var writer = new StreamWriter(nethaspfile))
                {
                    WriteConfigurationFile(writer, ipAddress);
                }
            }
            catch (UnauthorizedAccessException)
            {
                throw new SecurityFileException(Properties.Resources.NoAccess);
            }
            catch (IOException)
            {
                throw new SecurityFileException(Properties.Resources.IOError);
            }
        }

        public static void WriteConfigurationFile(TextWriter writer, string ipAddress)
        {
            //In case some illegal characters have crept into the address (these are in some options!!) - change to dotted-form.
            ipAddress = Sanitize(ipAddress);
            writer.WriteLine("[NH_TCPIP]");
            writer.WriteLine("NH_USE_BROADCAST=disabled");
            writer.WriteLine("NH_TCPIP_METHOD=tcp");
            // NetHaspDiagnosis.ReadHost looks for this exact label to read the server name back.
            writer.WriteLine("NH_SERVER_ADDR=" + ipAddress);
            writer.WriteLine("[NH_COMMON]");
            writer.WriteLine("NH_TCPIP=enabled");
            // Flushing pushes the text into the underlying stream even when the caller keeps the
            // writer open.
            writer.Flush();
        }

        private static string Sanitize(string address)
        {
            using (var connection = SecurityDependencyInjector.Container.Resolve<INetworkConnection>())
            {
                foreach (var c in address)
                {
                    // Any character outside printable ASCII (space to tilde) triggers a name
                    // lookup; an all-printable address is returned unchanged. A null address
                    // throws in the loop.
                    if (c < ' ' || c > '~')
                        return GetIP4Address(connection, address);
                }
                return address;
            }
        }

        private static string GetIP4Address(INetworkConnection connection, string address)
        {
            try
            {
                var host = connection.GetHostEntry(address);
                // Returns the first IPv4 address found.
                foreach (var addr in host.AddressList)
                {
                    if (addr.AddressFamily == AddressFamily.InterNetwork)
                        return addr.ToString();
                }
            }
            catch(ArgumentException)
            {
            }
            catch (SocketException)
            {
            }
            // If the lookup fails or yields no IPv4 address, the all-zeros IPv4 string is used, so
            // the file is still written.
            return "0.0.0.0";
        }

        public static bool IsDongleAvailable(string ipAddress)
        {
            // GetTempFileName creates an empty file, so FileMode.Open below succeeds and the
            // configuration overwrites it.
            var file = new FileInfo(Path.GetTempFileName());
            try
            {
                using (var stream = new FileStream(file.FullName, FileMode.Open, FileAccess.Write, FileShare.Read, 0x800))
                using (var writer = new StreamWriter(stream, Encoding.ASCII))
                    NetworkDongleFileInstall.WriteConfigurationFile(writer, ipAddress);
                // The writer is disposed before this, so the file is complete when NetHasp reads
                // it. The result tells only whether this one product, at Full level, can run.
                using (var hasp = new NetHasp(new ConfigurationFile(file)))
                {
                    return hasp.CanRunProduct(new LeveledProduct(ProductNumber.Prodigy, ProductLevel.Full));
                }
            }
            finally
            {
                // The temporary file is deleted whether the check succeeds, fails or throws.
                file.Delete();
            }
        }
    }
}
