/*
 * Works out why a networked Hasp key cannot run a product and maps the cause to a HaspProblem.
 * Diagnose checks in a fixed order: drivers, then the configuration file, then a trial run of the
 * product, then the options on the key. On failure it reads the key's last error code; for one
 * code it probes the server named in the configuration file through DiagnoseConnection. ServerName
 * is set only as a side effect of Diagnose, once an existing configuration file has been read.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Unity;

namespace Pritelio.Application.Security
{
    public class NetHaspDiagnosis
    {
        private readonly INetHasp hasp;
        private readonly LeveledProduct product;
        private readonly IConfigurationFile configurationFile;
        private readonly ProductOptions requiredOptions;
        public string ServerName { get; private set; }

        public NetHaspDiagnosis(INetHasp netHasp, LeveledProduct product, ProductOptions requiredOptions)
        {
            hasp = netHasp;
            // The configuration file object is taken once here. Diagnose refreshes it, so a file
            // created after construction is still seen.
            configurationFile = netHasp.ConfigurationFile;
            this.product = product;
            this.requiredOptions = requiredOptions;
        }

        public bool CanProgram { get { return hasp.SecurityId != null; } }

        public HaspProblem Diagnose()
        {
            //Check that there are drivers ok
            if (!hasp.HaveHaspDrivers())
                return HaspProblem.NoDrivers;

            //Check for a nethasp.ini file
            configurationFile.Refresh();
            if (!configurationFile.Exists)
                return HaspProblem.NoConfig;

            ServerName = ReadHost(configurationFile);

            //Try it
            if (hasp.CanRunProduct(product))
            {
                // Every required option bit must be on the key. Requiring two options when the key
                // holds only one of them gives ProductOptions.
                if ((hasp.AllOptions & requiredOptions) != requiredOptions)
                    return HaspProblem.ProductOptions;

                return HaspProblem.None;
            }

            //It didn't work, find out why
            var lastError = hasp.LastError;
            // LastError was captured just before this, because this call runs another product
            // check. The code switched on therefore belongs to the failed attempt.
            FetchSecurityId(hasp);

            switch (lastError)
            {
            case 129:
                return HaspProblem.NoDongle;
            case 130:
                return HaspProblem.NotProgrammed;
            case 133:
                return HaspProblem.OutOfLicenses;
            case 15:
                // A missing NH_SERVER_ADDR line leaves ServerName null. That case is reported as a
                // bad configuration and is not probed.
                if (ServerName == null)
                    return HaspProblem.BadConfig;
                return DiagnoseConnection(ServerName);
            case 0:
                //Hmm. Does OK mean OK here? Probably means that it wasn't one of the others.
                var haveLicenceForYearOne = hasp.CanRunProduct(new LeveledProduct(product.DongleId, 0, product.Level));
                if (haveLicenceForYearOne)
                    return HaspProblem.Embargo;
                return HaspProblem.Unknown;
            default:
                return HaspProblem.Unknown;
            }
        }

        //This method has been moved here so that the only time security id is safely fetched is in diagnose
        private static void FetchSecurityId(IHasp hasp)
        {
            //Get the security id with a product that won't increment the counter
            hasp.CanRunProduct(new LeveledProduct(ProductNumber.RedDongleBaron, ProductLevel.Full));
        }

        private static string ReadHost(IConfigurationFile config)
        {
            const string idLabel = @"NH_SERVER_ADDR=";
            using (var reader = new StreamReader(config.Open(FileMode.Open, FileAccess.Read, FileShare.Read)))
            {
                while (!reader.EndOfStream)
                {
                    var line = reader.ReadLine();
                    // Takes the first line that starts with the label exactly (ordinal,
                    // case-sensitive, no leading spaces) and returns the rest trimmed, so
                    // "NH_SERVER_ADDR= host " gives "host". Null is returned if no line matches.
                    if (line.StartsWith(idLabel, StringComparison.Ordinal))
                        return line.Remove(0, idLabel.Length).Trim();
                }
            }
            return null;
        }

        public static HaspProblem DiagnoseConnection(string host)
        {
            IPHostEntry hostEntry;
            try
            {
                // Each stage resolves its own INetworkConnection from the container and disposes
                // it before the next stage starts.
                using (var connection = SecurityDependencyInjector.Container.Resolve<INetworkConnection>())
                {
                    hostEntry = connection.GetHostEntry(host);
                }
            }
            catch (SocketException)
            {
                return HaspProblem.UnknownHost;
            }
            catch (ArgumentException)
            {
                return HaspProblem.UnknownHost;
            }

            // Stages stop at the first failure: no address, then the first port, then the second.
            // Only SocketException is caught on the connects.
            if (hostEntry.AddressList.Length == 0)
                return HaspProblem.UnknownHost;
            try
            {
                using (var connection = SecurityDependencyInjector.Container.Resolve<INetworkConnection>())
                {
                    connection.Connect(hostEntry.AddressList, 135);
                }
            }
            catch (SocketException)
            {
                return HaspProblem.MachineOff;
            }
            try
            {
                using (var connection = SecurityDependencyInjector.Container.Resolve<INetworkConnection>())
                {
                    connection.Connect(hostEntry.AddressList, 475);
                }
            }
            catch (SocketException)
            {
                return HaspProblem.ManagerNotRunning;
            }
            // Both ports answered, so the network is not blamed and the cause stays unknown.
            return HaspProblem.Unknown;
        }
    }
}
