using System;
using CopyProtection;
using Pritelio.Application.Security;
using Pritelio.Application.Security.HaspKey;
using Xunit;

namespace Security.Tests
{
    public class KeyTests : IDisposable
    {
        static readonly LeveledProduct qiFull = new LeveledProduct(ProductNumber.WatersTransOmicsMetabolomics, ProductLevel.Full);

        public KeyTests()
        {
            Device.UnplugAll();
        }

        public void Dispose()
        {
            Device.UnplugAll();
        }

        internal static AuthorizationResult Authorise(LeveledProduct product)
        {
            return new AuthorizationResult(new VendorAladdin(new AladdinAuthorizationValues(product), InstalledHasp.HaspQuestioner));
        }

        [Fact]
        public void VendorAladdinAuthorisesAProductOnTheInstalledKey()
        {
            Device.PlugIn(new MemoHasp5(), 1234, 5678);
            using (var key = new MemoHasp5())
            {
                key.ProgramMultipleProducts(ProductLevel.Full, 1, ProductNumber.WatersTransOmicsMetabolomics);
                key.ProgramOptions(OptionsBufferMaker.MakeOptionsBuffer(ProductOptions.Csa));
            }

            using (var result = Authorise(qiFull))
            {
                Assert.True(result.Authorized);
                Assert.True(result.ProductIsFullyOwned);
                Assert.Equal("1234/5678", result.PublicSecurityKey);
                Assert.Equal("Aladdin dongle;Unlimited Licence;1234/5678;", result.AuthorizationReport());
                Assert.True(result.IsModuleAuthorized((int)ProductOptions.Csa));
                Assert.False(result.IsModuleAuthorized((int)ProductOptions.Inca));
            }
        }

        [Fact]
        public void VendorAladdinRefusesWithoutAKeyThatRunsTheProduct()
        {
            using (var result = Authorise(qiFull))
            {
                Assert.False(result.Authorized);
                Assert.Equal("Aladdin dongle;Unlicensed. (no dongle found);", result.AuthorizationReport());
                Assert.False(result.IsModuleAuthorized((int)ProductOptions.Csa));
            }

            Device.PlugIn(new MemoHasp4(), 1, 2);
            using (var result = Authorise(qiFull))
                Assert.False(result.Authorized);
        }

        [Fact]
        public void SecurityManagerKeepsTheKeyItFound()
        {
            Device.PlugIn(new MemoHasp1(), 7, 8);
            using (var key = new MemoHasp1())
                key.ProgramProduct(1, ProductNumber.Array, ProductLevel.Full);

            using (var manager = new SecurityManager(InstalledHasp.HaspQuestioner, new AladdinAuthorizationValues(new LeveledProduct(ProductNumber.Array, ProductLevel.Full))))
            {
                Assert.Throws<InvalidOperationException>(() => manager.SecurityId);
                Assert.False(manager.IsModuleLicensed(ProductOptions.Csa));
                Assert.True(manager.CanRunProduct());
                Assert.Equal("7/8", manager.SecurityId);
                Assert.True(manager.CanRunProduct());
            }
        }

        [Fact]
        public void MemoKeyIsProgrammedAndChecked()
        {
            Device.PlugIn(new MemoHasp1(), 11, 22);
            using (var key = new MemoHasp1())
            {
                Assert.True(key.Present());
                Assert.Equal("11/22", key.SecurityId);
                Assert.Equal(HaspType.MemoHasp1, key.HaspType);
                Assert.False(key.IsRegistered());

                key.RegisterDongle();
                key.ProgramProduct(1, ProductNumber.Phoretix1DPro, ProductLevel.Light);
                key.ProgramMultipleProducts(ProductLevel.Full, 1, ProductNumber.TotalLab1D, ProductNumber.Array);
                key.ProgramOptions(OptionsBufferMaker.MakeOptionsBuffer(ProductOptions.Inca, ProductOptions.Picking));

                Assert.True(key.IsRegistered());
                Assert.True(key.CanRunProduct(new LeveledProduct(ProductNumber.Phoretix1DPro, ProductLevel.Light)));
                Assert.False(key.CanRunProductReporting(new LeveledProduct(ProductNumber.Phoretix1DPro, ProductLevel.Full)));
                Assert.True(key.CanRunMultipleProducts(ProductLevel.Entry, ProductNumber.TotalLab1D, ProductNumber.Array));
                Assert.False(key.CanRunMultipleProducts(ProductLevel.Full, ProductNumber.TotalLab1D, ProductNumber.Phoretix1DPro));
                Assert.Equal(1, key.EmbargoNumber(ProductNumber.Phoretix1DPro));
                Assert.Equal(ProductOptions.Inca | ProductOptions.Picking, key.AllOptions);
                Assert.True(key.IsOptionOn(ProductOptions.Picking | ProductOptions.Csa));
                Assert.False(key.IsOptionOn(ProductOptions.Csa));

                key.Clear();
                Assert.False(key.IsRegistered());
                Assert.False(key.CanRunProductReporting(new LeveledProduct(ProductNumber.TotalLab1D, ProductLevel.Entry)));
                Assert.Equal(ProductOptions.None, key.AllOptions);
                Assert.Equal(0, key.EmbargoNumber(ProductNumber.TotalLab1D));
            }
        }

        [Fact]
        public void EmbargoNumbersOfNeighbouringSlotsStayApart()
        {
            Device.PlugIn(new MemoHasp2(), 1, 1);
            using (var key = new MemoHasp2())
            {
                for (var slot = 0; slot < 4; slot++)
                    key.ProgramProduct(1, new ProductNumber((ProductDongleId)slot, slot + 5), ProductLevel.Full);
                for (var slot = 0; slot < 4; slot++)
                    Assert.Equal(slot + 5, key.EmbargoNumber(new ProductNumber((ProductDongleId)slot, 0)));
            }
        }

        [Fact]
        public void MemoKeyRefusesLowerEmbargoMissingLevelAndSlotsOutOfRange()
        {
            Device.PlugIn(new MemoHasp5(), 1, 2);
            using (var key = new MemoHasp5())
            {
                key.ProgramProduct(1, new ProductNumber(ProductDongleId.WatersTransOmicsMetabolomics, 2), ProductLevel.Light);

                Assert.True(key.CanRunProductReporting(new LeveledProduct(ProductDongleId.WatersTransOmicsMetabolomics, 2, ProductLevel.Light)));
                Assert.False(key.CanRunProductReporting(new LeveledProduct(ProductDongleId.WatersTransOmicsMetabolomics, 3, ProductLevel.Light)));
                Assert.False(key.CanRunProductReporting(new LeveledProduct(ProductDongleId.WatersTransOmicsMetabolomics, 2, ProductLevel.Entry)));

                Assert.False(key.CanRunProduct(new LeveledProduct(ProductNumber.TotalLab1D, ProductLevel.Full)));
                Assert.Throws<HaspProgrammingException>(() => key.ProgramProduct(1, ProductNumber.TotalLab1D, ProductLevel.Full));
                Assert.Throws<HaspProgrammingException>(() => key.EmbargoNumber(ProductNumber.TotalLab1D));
            }
        }

        [Fact]
        public void KeysAnswerOnlyToTheirOwnKind()
        {
            using (var absent = new MemoHasp3())
            {
                Assert.False(absent.Present());
                Assert.Null(absent.SecurityId);
                Assert.Throws<HaspProgrammingException>(() => absent.Clear());
                Assert.Throws<HaspProgrammingException>(() => absent.IsRegistered());
            }

            Device.PlugIn(new MemoHasp4(), 1, 2);
            using (var otherKind = new MemoHasp3())
                Assert.False(otherKind.Present());
            using (var timeKey = new TimeHasp())
                Assert.False(timeKey.Present());
        }

        [Fact]
        public void TimeKeyRunsProductsOnlyBeforeItsEndDate()
        {
            Device.PlugIn(new TimeHasp(), 3, 4);
            using (var key = new TimeHasp())
            {
                Assert.True(key.Present());
                Assert.Equal("3/4", key.SecurityId);
                Assert.Equal(DateTime.Today, key.CurrentDate);
                Assert.False(key.HaspWithinDate());

                key.Clear();
                key.ProgramMultipleProducts(ProductLevel.Light, 1, ProductNumber.Progenesis, ProductNumber.Prodigy);
                key.ProgramOptions(OptionsBufferMaker.MakeOptionsBuffer(ProductOptions.SameSpots));
                key.SetCurrentDateOnDongle(new DateTime(2030, 5, 6));
                key.SetEndDate(new DateTime(2030, 6, 1));

                Assert.Equal(new DateTime(2030, 5, 6), key.CurrentDate);
                Assert.Equal(new DateTime(2030, 6, 1), key.EndDate);
                Assert.True(key.CanRunProduct(new LeveledProduct(ProductNumber.Progenesis, ProductLevel.Light)));
                Assert.True(key.CanRunProduct(new LeveledProduct(ProductNumber.Prodigy, ProductLevel.Entry)));
                Assert.False(key.CanRunProduct(new LeveledProduct(ProductNumber.Progenesis, ProductLevel.Full)));
                Assert.False(key.CanRunProduct(new LeveledProduct(ProductNumber.Lcms, ProductLevel.Entry)));
                Assert.Equal(ProductOptions.SameSpots, key.AllOptions);
                Assert.Equal(0, key.EmbargoNumber(ProductNumber.Progenesis));
                Assert.False(key.IsRegistered());

                key.SetEndDate(new DateTime(2030, 5, 6));
                Assert.False(key.CanRunProduct(new LeveledProduct(ProductNumber.Progenesis, ProductLevel.Light)));
                Assert.Equal(ProductOptions.None, key.AllOptions);
            }
        }

        [Fact]
        public void DriversAreReportedMissing()
        {
            Assert.True(InstalledHasp.HaveHaspDrivers());
            Device.DriversInstalled = false;
            Assert.False(InstalledHasp.HaveHaspDrivers());
        }

        [Fact]
        public void OptionBytesAreInverted()
        {
            Assert.Equal(0xFF, OptionsBufferMaker.MakeOptionsBuffer((ProductOptions[])null));
            Assert.Equal(0xFA, OptionsBufferMaker.MakeOptionsBuffer(ProductOptions.Csa, ProductOptions.Picking));
            Assert.Equal((byte?)0xE5, OptionsBufferMaker.MakeOptionsBuffer(DongleProgrammingProductOption.WithoutDige));
            Assert.Equal((byte?)0xE4, OptionsBufferMaker.MakeOptionsBuffer(DongleProgrammingProductOption.WithDige));
            Assert.Equal(new[] { ProductOptions.Inca, ProductOptions.SameSpots, ProductOptions.AutoAlign, ProductOptions.Csa }, OptionsArrayMaker.WithDige);
            Assert.Throws<ArgumentException>(() => OptionsBufferMaker.MakeOptionsBuffer((DongleProgrammingProductOption)7));
        }
    }
}
