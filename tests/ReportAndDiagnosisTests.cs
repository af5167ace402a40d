using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using Pritelio.Application.Security;
using Pritelio.Application.Security.HaspKey;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Each test starts and ends with no emulated keys plugged in and with drivers as the previous
    /// test left them; its temporary folder is deleted with its contents.
    /// </summary>
    public class ReportAndDiagnosisTests : IDisposable
    {
        static readonly LeveledProduct qiFull = new LeveledProduct(ProductNumber.WatersTransOmicsMetabolomics, ProductLevel.Full);

        readonly DirectoryInfo folder = Directory.CreateTempSubdirectory();

        public ReportAndDiagnosisTests()
        {
            Device.UnplugAll();
        }

        public void Dispose()
        {
            Device.UnplugAll();
            folder.Delete(true);
        }

        /// <summary>
        /// Plugs in a MemoHasp5 as 1/2 with one Full user of the metabolomics product and the given
        /// options.
        /// </summary>
        static void PlugInQiKey(params ProductOptions[] options)
        {
            Device.PlugIn(new MemoHasp5(), 1, 2);
            using (var key = new MemoHasp5())
            {
                key.ProgramMultipleProducts(ProductLevel.Full, 1, ProductNumber.WatersTransOmicsMetabolomics);
                key.ProgramOptions(OptionsBufferMaker.MakeOptionsBuffer(options));
            }
        }

        /// <summary>
        /// Served key 5/6 programmed only for RedDongleBaron; the returned client has not logged in
        /// yet.
        /// </summary>
        NetHasp ServedNetworkKey()
        {
            NetworkKeyTests.ServeKey("keyserver.test", 1, ProductNumber.RedDongleBaron);
            return new NetHasp(NetworkKeyTests.WriteConfiguration(folder, "keyserver.test"));
        }

        [Fact]
        public void ProductReportListsEveryInstalledKeyAndTheTimeKeysEndDate()
        {
            PlugInQiKey(ProductOptions.Csa);
            Device.PlugIn(new TimeHasp(), 3, 4);
            using (var timeKey = new TimeHasp())
                timeKey.SetEndDate(new DateTime(2030, 6, 1));

            var report = ProductDump.BuildReport();

            // The time key's end date appears on the root as yyyy-MM-dd.
            Assert.Equal("2030-06-01", report.DocumentElement.GetAttribute("timeout"));
            var memoKey = (XmlElement)report.SelectSingleNode("/Products/Hasp[@id='1/2']");
            Assert.Equal("MemoHasp5", memoKey.GetAttribute("type"));
            Assert.Equal("Csa", memoKey.GetAttribute("options"));
            var qi = memoKey.SelectSingleNode("Product[@name='Progenesis QI']");
            Assert.Equal("True", qi.Attributes["installed"].Value);
            // The product was programmed with embargo 3; a local key reports Users as 0 although
            // one user was programmed.
            Assert.Equal("3", qi.SelectSingleNode("Embargo").InnerText);
            Assert.Equal("0", qi.SelectSingleNode("Users").InnerText);
            var coMet = memoKey.SelectSingleNode("Product[@name='Progenesis CoMet']");
            Assert.Equal("False", coMet.Attributes["installed"].Value);
            // Products the key does not hold carry no Users element.
            Assert.Null(coMet.SelectSingleNode("Users"));
            Assert.Equal("TimeHasp", ((XmlElement)report.SelectSingleNode("/Products/Hasp[@id='3/4']")).GetAttribute("type"));
        }

        [Fact]
        public void ProductReportWithoutKeysIsEmpty()
        {
            var details = ProductDump.BuildDetails();

            Assert.Null(details.Timeout);
            Assert.Empty(details.Hasps);
            // With no keys the root element is empty and has no timeout attribute.
            Assert.Equal("<Products />", ProductDump.BuildReport().OuterXml);
        }

        [Fact]
        public void ProductReportForOneKeyGivesUsersAndReadErrors()
        {
            using (var key = ServedNetworkKey())
            {
                // Before login the served key cannot be read; the check reports this per product
                // instead of throwing.
                Assert.Equal("The dongle cannot be read.", HaspProductsCheck.CheckAllProductsFromHasp(key)["Progenesis QI"].Error);

                key.CanRunProduct(new LeveledProduct(ProductNumber.RedDongleBaron, ProductLevel.Full));
                // Logging in first lets the programming reach the served key.
                key.ProgramMultipleProducts(ProductLevel.Entry, 3, ProductNumber.CfrPart11, ProductNumber.TotalLabCfrPart11, ProductNumber.TotalLab1D);
                var text = new StringBuilder();
                using (var writer = XmlWriter.Create(text))
                    ProductDump.BuildReportForHasp(writer, key);
                var report = new XmlDocument();
                report.LoadXml(text.ToString());

                var hasp = report.SelectSingleNode("/Products/Hasp[@id='5/6'][@type='NetHasp']");
                // A network key reports the 3 users programmed for each product.
                Assert.Equal("3", hasp.SelectSingleNode("Product[@name='TotalLab 1D 21CFR']/Users").InnerText);
                Assert.Equal("3", hasp.SelectSingleNode("Product[@name='TotalLab TL100']/Users").InnerText);
                Assert.Equal("False", hasp.SelectSingleNode("Product[@name='Phoretix 1D']/@installed").Value);
            }
        }

        [Fact]
        public void LocalDiagnosisFindsWhyAProductCannotRun()
        {
            PlugInQiKey(ProductOptions.Csa);
            using (var key = new MemoHasp5())
            {
                Assert.Equal(HaspProblem.None, new LocalHaspDiagnosis(key, qiFull, ProductOptions.Csa).Diagnose());
                // Inca is asked for but only Csa was programmed.
                Assert.Equal(HaspProblem.ProductOptions, new LocalHaspDiagnosis(key, qiFull, ProductOptions.Csa | ProductOptions.Inca).Diagnose());
                // Embargo 4 is above the 3 the key was programmed with.
                Assert.Equal(HaspProblem.Embargo, new LocalHaspDiagnosis(key, new LeveledProduct(ProductDongleId.WatersTransOmicsMetabolomics, 4, ProductLevel.Full), ProductOptions.None).Diagnose());
                Assert.Equal(HaspProblem.NotProgrammed, new LocalHaspDiagnosis(key, new LeveledProduct(ProductNumber.ProgenesisQiMetlinPlugin, ProductLevel.Full), ProductOptions.None).Diagnose());

                var diagnosis = new InstalledHaspDiagnosis(key, qiFull, ProductOptions.Inca);
                diagnosis.Diagnose();
                Assert.Equal(HaspProblem.ProductOptions, diagnosis.LocalProblem);
                // The local key found takes the place of a network key, so the network side is not
                // tried.
                Assert.Equal(HaspProblem.NetHaspPreventedByLocalHasp, diagnosis.NetworkProblem);
                // No network key is plugged in locally.
                Assert.Equal(HaspProblem.NoDongle, diagnosis.LocalNetHaspProblem);
                Assert.Equal(NetHaspTroubleshootingAction.Unknown, diagnosis.NetHaspTroubleshootingAction);

                Device.DriversInstalled = false;
                // Without drivers, both the local and the network checks report NoDrivers ahead of
                // the options problem.
                Assert.Equal(HaspProblem.NoDrivers, new LocalHaspDiagnosis(key, qiFull, ProductOptions.None).Diagnose());
                diagnosis.Diagnose();
                Assert.Equal(HaspProblem.NoDrivers, diagnosis.NetworkProblem);
            }
        }

        [Fact]
        public void NetworkDiagnosisFindsWhyTheServedKeyCannotRunAProduct()
        {
            using (var key = ServedNetworkKey())
            {
                var diagnosis = new InstalledHaspDiagnosis(key, qiFull, ProductOptions.Csa);
                diagnosis.Diagnose();
                Assert.Equal(HaspProblem.NoDongle, diagnosis.LocalProblem);
                Assert.Equal(HaspProblem.NotProgrammed, diagnosis.NetworkProblem);
                Assert.Equal("keyserver.test", diagnosis.ServerName);
                Assert.True(diagnosis.NetworkProgrammable);
                Assert.Equal(NetHaspTroubleshootingAction.OfferProgramming, diagnosis.NetHaspTroubleshootingAction);

                // A failed check keeps its login, so the retry that tells an embargo needs a second user.
                key.ProgramMultipleProducts(ProductLevel.Full, 2, ProductNumber.WatersTransOmicsMetabolomics);
                // Embargo 4 asked for against the 3 programmed for this product.
                Assert.Equal(HaspProblem.Embargo, new NetHaspDiagnosis(key, new LeveledProduct(ProductDongleId.WatersTransOmicsMetabolomics, 4, ProductLevel.Full), ProductOptions.None).Diagnose());
                // Csa is asked for but the served key has no options yet.
                Assert.Equal(HaspProblem.ProductOptions, new NetHaspDiagnosis(key, qiFull, ProductOptions.Csa).Diagnose());
                key.ProgramOptions(OptionsBufferMaker.MakeOptionsBuffer(ProductOptions.Csa));
                Assert.Equal(HaspProblem.None, new NetHaspDiagnosis(key, qiFull, ProductOptions.Csa).Diagnose());

                using (var secondUser = new NetHasp(key.ConfigurationFile))
                    Assert.Equal(HaspProblem.OutOfLicenses, new NetHaspDiagnosis(secondUser, qiFull, ProductOptions.None).Diagnose());
            }
        }

        [Fact]
        public void NetworkDiagnosisFindsConfigurationAndServerProblems()
        {
            // No nethasp.ini was written, so the user is asked to choose a server.
            using (var key = new NetHasp(new ConfigurationFile(new FileInfo(Path.Combine(folder.FullName, "nethasp.ini")))))
            {
                var diagnosis = new InstalledHaspDiagnosis(key, qiFull, ProductOptions.None);
                diagnosis.Diagnose();
                Assert.Equal(HaspProblem.NoConfig, diagnosis.NetworkProblem);
                Assert.Equal(NetHaspTroubleshootingAction.AskUserToSelectServer, diagnosis.NetHaspTroubleshootingAction);
            }

            var withoutServer = new FileInfo(Path.Combine(folder.FullName, "noserver.ini"));
            // A configuration without NH_SERVER_ADDR counts as bad rather than missing.
            File.WriteAllText(withoutServer.FullName, "[NH_COMMON]\nNH_TCPIP=enabled\n");
            using (var key = new NetHasp(new ConfigurationFile(withoutServer)))
                Assert.Equal(HaspProblem.BadConfig, new NetHaspDiagnosis(key, qiFull, ProductOptions.None).Diagnose());

            // The served key is a MemoHasp1, not a network key, so the server has no dongle to
            // offer.
            Device.Serve(Device.PlugIn(new MemoHasp1(), 1, 2), "keyserver.test");
            using (var key = new NetHasp(NetworkKeyTests.WriteConfiguration(folder, "keyserver.test")))
                Assert.Equal(HaspProblem.NoDongle, new NetHaspDiagnosis(key, qiFull, ProductOptions.None).Diagnose());

            // Nothing is served on the loopback address.
            using (var key = new NetHasp(NetworkKeyTests.WriteConfiguration(folder, "127.0.0.1")))
                Assert.Equal(HaspProblem.MachineOff, new NetHaspDiagnosis(key, qiFull, ProductOptions.None).Diagnose());
        }

        [Fact]
        public void ConnectionDiagnosisTriesTheServersPorts()
        {
            // A name that cannot be resolved is told apart from a machine that does not answer.
            Assert.Equal(HaspProblem.UnknownHost, NetHaspDiagnosis.DiagnoseConnection("keyserver.invalid"));
            Assert.Equal(HaspProblem.MachineOff, NetHaspDiagnosis.DiagnoseConnection("127.0.0.1"));

            var machine = new TcpListener(IPAddress.Loopback, 135);
            machine.Start();
            try
            {
                // With port 135 answering and 475 not, the manager is reported as not running.
                Assert.Equal(HaspProblem.ManagerNotRunning, NetHaspDiagnosis.DiagnoseConnection("127.0.0.1"));

                var manager = new TcpListener(IPAddress.Loopback, 475);
                manager.Start();
                try
                {
                    // With both ports answering, no cause can be named.
                    Assert.Equal(HaspProblem.Unknown, NetHaspDiagnosis.DiagnoseConnection("127.0.0.1"));
                }
                finally
                {
                    manager.Stop();
                }
            }
            finally
            {
                machine.Stop();
            }
        }

        [Fact]
        public void NetworkActionIsAdvisedFromBothProblems()
        {
            // A bad configuration or an unreachable server leads to choosing a server.
            Assert.Equal(NetHaspTroubleshootingAction.AskUserToSelectServer,
                InstalledHaspDiagnosis.AdviseNetworkAction(HaspProblem.BadConfig, HaspProblem.None, true));
            Assert.Equal(NetHaspTroubleshootingAction.AskUserToSelectServer,
                InstalledHaspDiagnosis.AdviseNetworkAction(HaspProblem.MachineOff, HaspProblem.NoDongle, true));
            // A programming problem on the local network key wins over the host error, so
            // programming is offered.
            Assert.Equal(NetHaspTroubleshootingAction.OfferProgramming,
                InstalledHaspDiagnosis.AdviseNetworkAction(HaspProblem.UnknownHost, HaspProblem.Embargo, false));
            Assert.Equal(NetHaspTroubleshootingAction.AskUserToSelectServer,
                InstalledHaspDiagnosis.AdviseNetworkAction(HaspProblem.ManagerNotRunning, HaspProblem.None, true));
            // A network key that is not programmed, with none plugged in locally, leads to asking
            // for it to be plugged in.
            Assert.Equal(NetHaspTroubleshootingAction.AskUserToPlugNetHaspInLocally,
                InstalledHaspDiagnosis.AdviseNetworkAction(HaspProblem.NotProgrammed, HaspProblem.NoDongle, false));
            Assert.Equal(NetHaspTroubleshootingAction.Unknown,
                InstalledHaspDiagnosis.AdviseNetworkAction(HaspProblem.OutOfLicenses, HaspProblem.NoDongle, true));
        }

        [Fact]
        public void LocallyPluggedNetworkKeyIsDiagnosedLocallyToo()
        {
            // The network key is plugged in locally, unprogrammed, while its configuration names a
            // server that serves nothing.
            Device.PlugIn(new NetHasp(null), 5, 6);
            using (var key = new NetHasp(NetworkKeyTests.WriteConfiguration(folder, "keyserver.test")))
            {
                var diagnosis = new InstalledHaspDiagnosis(key, qiFull, ProductOptions.None);
                diagnosis.Diagnose();
                Assert.Equal(HaspProblem.NotProgrammed, diagnosis.NetworkProblem);
                Assert.Equal(HaspProblem.NotProgrammed, diagnosis.LocalNetHaspProblem);
                Assert.Equal(NetHaspTroubleshootingAction.OfferProgramming, diagnosis.NetHaspTroubleshootingAction);
            }
        }
    }
}
