using System;
using System.IO;
using System.Linq;
using Pritelio.Application.Security;
using Pritelio.Application.Security.HaspKey;
using Pritelio.Atlanta;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Each test starts and ends with no emulated keys plugged in, and gets its own temporary
    /// folder, deleted with its contents on dispose.
    /// </summary>
    public class NetworkKeyTests : IDisposable
    {
        readonly DirectoryInfo folder = Directory.CreateTempSubdirectory();

        public NetworkKeyTests()
        {
            // Device is static, so keys plugged in by an earlier test would otherwise show up in
            // SecurityIds and Installed().
            Device.UnplugAll();
        }

        public void Dispose()
        {
            Device.UnplugAll();
            folder.Delete(true);
        }

        /// <summary>
        /// Writes nethasp.ini naming the address into the folder and returns it; the diagnosis and
        /// upgrade tests reuse this.
        /// </summary>
        internal static ConfigurationFile WriteConfiguration(DirectoryInfo folder, string address)
        {
            NetworkDongleFileInstall.CopyNetworkDongleFiles(folder, address);
            return new ConfigurationFile(new FileInfo(Path.Combine(folder.FullName, "nethasp.ini")));
        }

        /// <summary>
        /// Programs network key 5/6 locally, every level of each product for the users, then serves it.
        /// </summary>
        internal static void ServeKey(string address, int users, params ProductNumber[] products)
        {
            // The key is plugged in locally as 5/6 first, so a NetHasp with no configuration file
            // can program it before it is served.
            var emulated = Device.PlugIn(new NetHasp(null), 5, 6);
            using (var key = new NetHasp(null))
                key.ProgramMultipleProducts(ProductLevel.Full, users, products);
            // From here clients reach it through the address; a NetHasp built from a configuration
            // file reports it not present locally.
            Device.Serve(emulated, address);
        }

        [Fact]
        public void QuestionerFindsTheInstalledKeysAndAsksThemById()
        {
            Device.PlugIn(new MemoHasp4(), 1, 2);
            Device.PlugIn(new TimeHasp(), 3, 4);
            using (var key = new MemoHasp4())
                key.ProgramProduct(1, ProductNumber.WatersTransOmicsProteomics, ProductLevel.Full);

            // Ids and types come back in the order the keys were plugged in.
            Assert.Equal(new[] { "1/2", "3/4" }, InstalledHasp.SecurityIds);
            Assert.Equal(new[] { HaspType.MemoHasp4, HaspType.TimeHasp }, InstalledHasp.AllLocallyInstalled().Select(h => h.HaspType));
            // With no id, the first key listed, 1/2, is returned.
            using (var installed = InstalledHasp.Installed())
                Assert.Equal("1/2", installed.SecurityId);
            using (var installed = InstalledHasp.Installed("3/4"))
                Assert.Equal(HaspType.TimeHasp, installed.HaspType);
            Assert.Equal(HaspType.MemoHasp4, InstalledHasp.GetHaspType("1/2"));
            Assert.True(InstalledHasp.CanRunMultipleProducts("1/2", ProductLevel.Full, ProductNumber.WatersTransOmicsProteomics));
            Assert.Equal(5, InstalledHasp.EmbargoNumber("1/2", ProductNumber.WatersTransOmicsProteomics));
            Assert.Equal(ProductOptions.None, InstalledHasp.AllOptions("1/2"));

            // An unknown id gives null, None, false and zero rather than throwing.
            Assert.Null(InstalledHasp.Installed("9/9"));
            Assert.Equal(HaspType.None, InstalledHasp.GetHaspType("9/9"));
            Assert.False(InstalledHasp.CanRunMultipleProducts("9/9", ProductLevel.Full));
            Assert.Equal(0, InstalledHasp.NumberOfUsers("9/9", ProductNumber.Lcms, ProductLevel.Full));
        }

        [Fact]
        public void NetworkKeyIsUsedOnlyWhenAskedOrWhenNoLocalKeyAndItsFileExist()
        {
            // With no local key and no nethasp.ini in the common folder nothing is found, yet
            // AlwaysUseNetHasp still hands back a network key.
            Assert.Null(InstalledHasp.Installed());
            Assert.Null(InstalledHasp.LocalInstalled());
            using (var always = InstalledHasp.Installed(NetHaspOption.AlwaysUseNetHasp))
                Assert.Equal(HaspType.NetHasp, always.HaspType);

            // Installed() reads the configuration from the common application data folder, so it
            // is written there and deleted in finally to keep it out of other tests.
            var commonFolder = new Program.ApplicationDataFolder().CommonApplicationData;
            WriteConfiguration(commonFolder, "keyserver.test");
            try
            {
                ServeKey("keyserver.test", 1, ProductNumber.RedDongleBaron);
                using (var installed = InstalledHasp.Installed())
                    Assert.Equal(HaspType.NetHasp, installed.HaspType);
                Assert.Equal(new[] { "5/6" }, InstalledHasp.SecurityIds);

                // Once a local key is plugged in it is preferred, though SecurityIds still lists
                // the served key as well.
                Device.PlugIn(new MemoHasp1(), 1, 2);
                using (var installed = InstalledHasp.Installed())
                    Assert.Equal(HaspType.MemoHasp1, installed.HaspType);
                Assert.Equal(new[] { "1/2", "5/6" }, InstalledHasp.SecurityIds);
            }
            finally
            {
                commonFolder.Delete(true);
            }
        }

        [Fact]
        public void VendorAladdinAuthorisesOnlyWhatTheServedKeyWasProgrammedFor()
        {
            var commonFolder = new Program.ApplicationDataFolder().CommonApplicationData;
            WriteConfiguration(commonFolder, "keyserver.test");
            try
            {
                // One user shared by two products, so a second login must fail while the first is
                // held.
                ServeKey("keyserver.test", 1, ProductNumber.RedDongleBaron, ProductNumber.Lcms);
                var lcms = new LeveledProduct(ProductNumber.Lcms, ProductLevel.Full);
                using (var result = KeyTests.Authorise(lcms))
                {
                    Assert.True(result.Authorized);
                    Assert.Equal("5/6", result.PublicSecurityKey);
                    using (var secondUser = KeyTests.Authorise(lcms))
                        Assert.False(secondUser.Authorized);
                }

                // TT900 was never programmed, so it is refused even with the user free.
                using (var result = KeyTests.Authorise(new LeveledProduct(ProductNumber.TT900, ProductLevel.Full)))
                    Assert.False(result.Authorized);
                // Disposing the first result gave its user back.
                using (var result = KeyTests.Authorise(lcms))
                    Assert.True(result.Authorized);
            }
            finally
            {
                commonFolder.Delete(true);
            }
        }

        [Fact]
        public void NetworkKeyIsProgrammedAndRunsProductsThroughItsServer()
        {
            var configuration = WriteConfiguration(folder, "keyserver.test");
            ServeKey("keyserver.test", 1, ProductNumber.RedDongleBaron);
            using (var key = new NetHasp(configuration))
            {
                Assert.Equal(configuration.FullName, key.ConfigurationFile.FullName);
                // Before any product is run the key has not logged in, so it is neither present
                // nor has an id.
                Assert.False(key.PresentLocally());
                Assert.False(key.Present());
                Assert.Null(key.SecurityId);

                // Running a product logs in through the server and learns the id 5/6.
                Assert.True(key.CanRunProduct(new LeveledProduct(ProductNumber.RedDongleBaron, ProductLevel.Full)));
                Assert.Equal("5/6", key.SecurityId);
                key.Clear();
                key.RegisterDongle();
                // Clearing and programming now go to the served key through the login just made.
                key.ProgramMultipleProducts(ProductLevel.Light, 4, ProductNumber.Lcms);
                key.ProgramOptions(OptionsBufferMaker.MakeOptionsBuffer(ProductOptions.AutoAlign));

                Assert.True(key.IsRegistered());
                Assert.Equal(4, key.NumberOfUsers(ProductNumber.Lcms, ProductLevel.Light));
                Assert.Equal(0, key.NumberOfUsers(ProductNumber.Lcms, ProductLevel.Full));
                Assert.Equal(4, key.EmbargoNumber(ProductNumber.Lcms));
                Assert.Equal(ProductOptions.AutoAlign, key.AllOptions);
                Assert.True(key.CanRunProductReporting(new LeveledProduct(ProductNumber.Lcms, ProductLevel.Light)));
                Assert.False(key.CanRunProductReporting(new LeveledProduct(ProductNumber.Lcms, ProductLevel.Full)));
                // Embargo 5 is above the 4 the key holds for this product, so it is refused.
                Assert.False(key.CanRunProductReporting(new LeveledProduct(ProductDongleId.Lcms, 5, ProductLevel.Light)));

                var lcms = new LeveledProduct(ProductNumber.Lcms, ProductLevel.Light);
                Assert.True(key.CanRunProduct(lcms));
                // Value2 is the 4 users programmed; Value1 is 1 with this key's single login.
                var users = key.QueryNetHaspLicense(new HaspProduct(ProductDongleId.Lcms, ProductLevel.Light));
                Assert.Equal(1, users.Value1);
                Assert.Equal(4, users.Value2);
                Assert.False(key.CanRunProduct(new LeveledProduct(ProductDongleId.Lcms, 5, ProductLevel.Light)));
                Assert.Equal(0, key.LastError);
            }
        }

        [Fact]
        public void NetworkKeyRefusesMoreUsersThanWereProgrammedUntilOneIsReleased()
        {
            var configuration = WriteConfiguration(folder, "keyserver.test");
            ServeKey("keyserver.test", 2, ProductNumber.TT900);
            var product = new LeveledProduct(ProductNumber.TT900, ProductLevel.Full);

            // Not in a using block, so it can be disposed mid-test to free its user.
            var first = new NetHasp(configuration);
            Assert.True(first.CanRunProduct(product));
            using (var second = new NetHasp(configuration))
            using (var third = new NetHasp(configuration))
            {
                Assert.True(second.CanRunProduct(product));
                Assert.False(third.CanRunProduct(product));
                Assert.Equal(133, third.LastError);

                // Disposing logs the first key out, freeing one of the two users for the third.
                first.Dispose();
                Assert.True(third.CanRunProduct(product));
                // Lcms was never programmed on the served key.
                Assert.False(third.CanRunProduct(new LeveledProduct(ProductNumber.Lcms, ProductLevel.Full)));
                Assert.Equal(130, third.LastError);
            }
        }

        [Fact]
        public void NetworkKeyIsFoundWithoutServerAndLocally()
        {
            using (var key = new NetHasp(WriteConfiguration(folder, "keyserver.test")))
            {
                // The configuration names an address where nothing is served, so the login fails.
                Assert.False(key.CanRunProduct(new LeveledProduct(ProductNumber.TT900, ProductLevel.Full)));
                Assert.Equal(15, key.LastError);

                // A network key plugged in locally is found by the same object, even though its
                // configuration names a server.
                Device.PlugIn(new NetHasp(null), 8, 9);
                key.ProgramProduct(1, ProductNumber.TT900, ProductLevel.Full);
                Assert.True(key.PresentLocally());
                Assert.True(key.Present());
                Assert.Equal("8/9", key.SecurityId);
                Assert.True(key.CanRunProduct(new LeveledProduct(ProductNumber.TT900, ProductLevel.Full)));
            }
        }

        [Fact]
        public void NetworkKeyWithoutConfigurationFileDoesNotLogIn()
        {
            ServeKey("keyserver.test", 1, ProductNumber.TT900);
            using (var key = new NetHasp(new ConfigurationFile(new FileInfo(Path.Combine(folder.FullName, "missing.ini")))))
            {
                // A missing configuration file is swapped for another path, and the served key is
                // not reached through it.
                Assert.NotEqual(Path.Combine(folder.FullName, "missing.ini"), key.ConfigurationFile.FullName);
                Assert.False(key.CanRunProduct(new LeveledProduct(ProductNumber.TT900, ProductLevel.Full)));
            }
        }

        [Fact]
        public void ConfigurationFileNamesTheKeyServer()
        {
            var writer = new StringWriter();
            NetworkDongleFileInstall.WriteConfigurationFile(writer, "keyserver.test");
            // Line endings are normalised so the expected text holds on any platform.
            Assert.Equal(
                "[NH_TCPIP]\nNH_USE_BROADCAST=disabled\nNH_TCPIP_METHOD=tcp\nNH_SERVER_ADDR=keyserver.test\n[NH_COMMON]\nNH_TCPIP=enabled\n",
                writer.ToString().Replace("\r\n", "\n"));

            writer = new StringWriter();
            NetworkDongleFileInstall.WriteConfigurationFile(writer, "bad\u0001name.invalid");
            // An address with a control character is written as 0.0.0.0.
            Assert.Contains("NH_SERVER_ADDR=0.0.0.0", writer.ToString());

            var programFolder = NetworkDongleFileInstall.ProgramCommonApplicationDataFolder("Some Program");
            // The folder sits under the machine-wide application data folder, then a fixed vendor
            // folder, then the program name.
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pritelio Dynamics", "Some Program"), programFolder.FullName);
        }

        [Fact]
        public void DongleIsAvailableAtAnAddressServingAProgrammedKey()
        {
            Assert.False(NetworkDongleFileInstall.IsDongleAvailable("keyserver.test"));

            ServeKey("keyserver.test", 1, ProductNumber.RedDongleBaron);
            // A served key programmed only for RedDongleBaron does not count as available.
            Assert.False(NetworkDongleFileInstall.IsDongleAvailable("keyserver.test"));

            using (var key = new NetHasp(WriteConfiguration(folder, "keyserver.test")))
            {
                // Logs in first so that ProgramProduct reaches the served key.
                key.CanRunProduct(new LeveledProduct(ProductNumber.RedDongleBaron, ProductLevel.Full));
                key.ProgramProduct(1, ProductNumber.Prodigy, ProductLevel.Full);
            }
            Assert.True(NetworkDongleFileInstall.IsDongleAvailable("keyserver.test"));
        }

        [Fact]
        public void WritingTheConfigurationWhereItCannotBeWrittenFails()
        {
            // A directory of the same name blocks writing the file; the failure surfaces as
            // SecurityFileException.
            folder.CreateSubdirectory("nethasp.ini");
            Assert.Throws<SecurityFileException>(() => NetworkDongleFileInstall.CopyNetworkDongleFiles(folder, "keyserver.test"));
        }
    }
}
