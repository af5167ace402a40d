using System;
using System.IO;
using System.Linq;
using Pritelio.Application.Security;
using Pritelio.Application.Security.HaspKey;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Each test starts and ends with no emulated keys plugged in; its temporary folder is deleted
    /// with its contents.
    /// </summary>
    public class UpgradeFileTests : IDisposable
    {
        static readonly DateTime endDate = new DateTime(2031, 3, 4);

        readonly DirectoryInfo folder = Directory.CreateTempSubdirectory();

        public UpgradeFileTests()
        {
            Device.UnplugAll();
        }

        public void Dispose()
        {
            Device.UnplugAll();
            folder.Delete(true);
        }

        FileInfo File(string name)
        {
            return new FileInfo(Path.Combine(folder.FullName, name));
        }

        /// <summary>
        /// 3 users, the end date as DateTime.ToBinary, Light level, Csa options and two products.
        /// </summary>
        static HaspUpgradeFile QiUpgrade(string dongleNumber, bool clearFirst)
        {
            return new HaspUpgradeFile(dongleNumber, clearFirst, 3, endDate.ToBinary(), ProductLevel.Light,
                OptionsBufferMaker.MakeOptionsBuffer(ProductOptions.Csa),
                new[] { ProductNumber.WatersTransOmicsMetabolomics, ProductNumber.ProgenesisQiMetlinPlugin });
        }

        [Theory]
        [InlineData("upgrade.do2")]
        [InlineData("upgrade.RDBLICENCE")]
        public void UpgradeFileIsWrittenAndReadBack(string name)
        {
            QiUpgrade("1/2", true).WriteDongleFile(File(name));

            var read = new HaspUpgradeFile();
            read.ReadDongleFile(File(name));

            Assert.Equal("1/2", read.DongleNumber);
            Assert.True(read.ClearFirst);
            Assert.Equal(3, read.Users);
            Assert.Equal(OptionsBufferMaker.MakeOptionsBuffer(ProductOptions.Csa), read.Options);
            Assert.Equal(new[] { "WatersTransOmicsMetabolomics/3", "ProgenesisQiMetlinPlugin/2" },
                read.ProductNumbers.Select(p => p.DongleId + "/" + p.EmbargoNumber));
            var contents = read.UpgradeFileContents();
            Assert.Contains("Dongle number: 1/2", contents);
            Assert.Contains("Users: 3", contents);
            Assert.Contains("Options: Csa", contents);
            Assert.Contains("Product: ProgenesisQiMetlinPlugin, embargo 2, level Light", contents);
        }

        [Fact]
        public void MemoKeyIsProgrammedFromAFile()
        {
            Device.PlugIn(new MemoHasp5(), 1, 2);
            QiUpgrade("1/2", false).WriteDongleFile(File("upgrade.do2"));
            using (var key = new MemoHasp5())
            {
                // Lcms is programmed beforehand, and an upgrade without clearing leaves it in
                // place.
                key.ProgramProduct(1, ProductNumber.Lcms, ProductLevel.Full);
                new HaspUpgradeFile().ProgramDongleFromFile(key, File("upgrade.do2"));

                Assert.True(key.CanRunProduct(new LeveledProduct(ProductNumber.WatersTransOmicsMetabolomics, ProductLevel.Light)));
                Assert.False(key.CanRunProduct(new LeveledProduct(ProductNumber.WatersTransOmicsMetabolomics, ProductLevel.Full)));
                Assert.Equal(2, key.EmbargoNumber(ProductNumber.ProgenesisQiMetlinPlugin));
                Assert.Equal(ProductOptions.Csa, key.AllOptions);
                Assert.True(key.CanRunProduct(new LeveledProduct(ProductNumber.Lcms, ProductLevel.Full)));

                QiUpgrade("1/2", true).WriteDongleFile(File("clear.do2"));
                new HaspUpgradeFile().ProgramDongleFromFile(key, File("clear.do2"));
                // An upgrade that clears first removes the Lcms programmed earlier.
                Assert.False(key.CanRunProduct(new LeveledProduct(ProductNumber.Lcms, ProductLevel.Full)));
            }
        }

        [Fact]
        public void TimeKeyIsProgrammedFromAStreamWithItsEndDate()
        {
            Device.PlugIn(new TimeHasp(), 3, 4);
            var stream = new MemoryStream();
            QiUpgrade("3/4", true).WriteDongleFile(stream);
            // Writing leaves the stream at its end, so it is rewound before reading.
            stream.Position = 0;
            using (var key = new TimeHasp())
            {
                new HaspUpgradeFile().ProgramDongleFromStream(key, stream);

                Assert.Equal(endDate, key.EndDate);
                // Programming also sets the key's current date to today.
                Assert.Equal(DateTime.Today, key.CurrentDate);
                Assert.True(key.CanRunProduct(new LeveledProduct(ProductNumber.ProgenesisQiMetlinPlugin, ProductLevel.Light)));
                Assert.Equal(ProductOptions.Csa, key.AllOptions);
            }
        }

        [Fact]
        public void NetworkKeyIsProgrammedFromAnUnencryptedStreamThroughItsServer()
        {
            NetworkKeyTests.ServeKey("keyserver.test", 1, ProductNumber.RedDongleBaron);
            var stream = new MemoryStream();
            QiUpgrade("5/6", true).WriteUnencrypted(stream);
            using (var key = new NetHasp(NetworkKeyTests.WriteConfiguration(folder, "keyserver.test")))
            {
                // Logged in already, as HaspQuestioner hands a network key back.
                key.CanRunProduct(new LeveledProduct(ProductNumber.RedDongleBaron, ProductLevel.Full));
                // A fresh stream over the bytes starts at position 0.
                new HaspUpgradeFile().ProgramDongleFromUnencryptedStream(key, new MemoryStream(stream.ToArray()));

                Assert.Equal(3, key.NumberOfUsers(ProductNumber.WatersTransOmicsMetabolomics, ProductLevel.Light));
                // RedDongleBaron, absent from the file, also reports 3 Light users after the
                // clearing upgrade.
                Assert.Equal(3, key.NumberOfUsers(ProductNumber.RedDongleBaron, ProductLevel.Light));
            }
        }

        [Fact]
        public void BadFilesAndOtherDonglesFilesAreRefused()
        {
            // Only the upgrade file extensions are accepted, for writing as well as reading.
            Assert.Throws<HaspUpgradeFileException>(() => QiUpgrade("1/2", false).WriteDongleFile(File("upgrade.txt")));
            System.IO.File.WriteAllText(File("upgrade.txt").FullName, "");
            Assert.Throws<HaspUpgradeFileException>(() => new HaspUpgradeFile().ReadDongleFile(File("upgrade.txt")));

            QiUpgrade("1/2", false).WriteDongleFile(File("upgrade.do2"));
            var damaged = System.IO.File.ReadAllBytes(File("upgrade.do2").FullName);
            // Changing only the last byte is enough for the read to be refused.
            damaged[damaged.Length - 1] ^= 0x55;
            System.IO.File.WriteAllBytes(File("damaged.do2").FullName, damaged);
            Assert.Throws<HaspUpgradeFileException>(() => new HaspUpgradeFile().ReadDongleFile(File("damaged.do2")));

            Device.PlugIn(new MemoHasp5(), 7, 7);
            using (var key = new MemoHasp5())
            {
                var error = Assert.Throws<HaspUpgradeFileException>(() => new HaspUpgradeFile().ProgramDongleFromFile(key, File("upgrade.do2")));
                Assert.Equal("This upgrade file is for dongle 1/2, but the dongle attached is 7/7.", error.Message);
                // The refused file leaves the key unprogrammed.
                Assert.False(key.CanRunProductReporting(new LeveledProduct(ProductNumber.WatersTransOmicsMetabolomics, ProductLevel.Entry)));
            }

            using (var absent = new MemoHasp1())
                Assert.Throws<HaspUpgradeFileException>(() => new HaspUpgradeFile().ProgramDongleFromFile(absent, File("upgrade.do2")));
        }
    }
}
