using System;
using System.Threading;
using CopyProtection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    public class CopyProtectionTests
    {
        class TestVendor : IVendor
        {
            public Func<ILicense> NextLicense = () => new UnlimitedAuthorization();
            public string Key = "K";
            public string Modules = "";
            public bool Disposed;
            public int LicensesCreated;
            public readonly AutoResetEvent LicenseCreated = new AutoResetEvent(false);

            public string Name { get { return "V"; } }
            public string PublicSecurityKey { get { return Key; } }
            public string ModuleReport() { return Modules; }
            public bool IsModuleLicensed(int moduleNumber) { return moduleNumber == 1; }

            public ILicense CreateLicense()
            {
                var license = NextLicense();
                Interlocked.Increment(ref LicensesCreated);
                LicenseCreated.Set();
                return license;
            }

            public void Dispose() { Disposed = true; }
        }

        class UseCountingVendor : TestVendor, IUseLimitedVendor
        {
            public int UsesSubtracted;

            public ILicense SubtractUses(int usesUsed)
            {
                UsesSubtracted += usesUsed;
                return new LeaseUsesAuthorization(0);
            }
        }

        [Fact]
        public void AuthorisesThroughTheVendorAndDisposesIt()
        {
            var vendor = new TestVendor { Modules = "M" };
            var result = new AuthorizationResult(vendor);

            Assert.True(result.Authorized);
            Assert.True(result.ProductIsFullyOwned);
            Assert.Equal("K", result.PublicSecurityKey);
            Assert.Equal("V;Unlimited Licence;M;K;", result.AuthorizationReport());
            Assert.True(result.IsModuleAuthorized(1));
            Assert.False(result.IsModuleAuthorized(2));
            Assert.Equal(string.Empty, result.ExpiryWarning());

            result.Dispose();
            Assert.True(vendor.Disposed);
        }

        [Fact]
        public void ReportSkipsEmptyEntriesAndModulesNeedTheLicence()
        {
            var vendor = new TestVendor { NextLicense = () => new AuthorizationError("none"), Key = "" };
            using (var result = new AuthorizationResult(vendor))
            {
                Assert.Equal("V;Unlicensed. (none);", result.AuthorizationReport());
                Assert.False(result.IsModuleAuthorized(1));
                Assert.Equal("Unlicensed. (none)", result.ExpiryWarning());
            }
        }

        [Fact]
        public void SubtractUsesReplacesTheLicenceThroughAUseLimitedVendor()
        {
            var vendor = new UseCountingVendor { NextLicense = () => new LeaseUsesAuthorization(5) };
            using (var result = new AuthorizationResult(vendor))
            {
                result.SubtractUses(5);

                Assert.Equal(5, vendor.UsesSubtracted);
                Assert.False(result.Authorized);
            }
        }

        [Fact]
        public void SubtractUsesIsIgnoredUnlessBothLicenceAndVendorCountUses()
        {
            var unlimitedVendor = new UseCountingVendor();
            using (var result = new AuthorizationResult(unlimitedVendor))
            {
                result.SubtractUses(1);
                Assert.Equal(0, unlimitedVendor.UsesSubtracted);
                Assert.True(result.Authorized);
            }

            using (var result = new AuthorizationResult(new TestVendor { NextLicense = () => new LeaseUsesAuthorization(1) }))
            {
                result.SubtractUses(1);
                Assert.True(result.Authorized);
            }
        }

        [Fact]
        public void TimerReauthorisesAndRaisesFailureOnlyWhileUnauthorised()
        {
            var vendor = new TestVendor();
            var failures = 0;
            var failed = new ManualResetEventSlim();
            using (var result = new AuthorizationResult(vendor))
            {
                result.TimedAuthorizationFailure += (sender, e) => { Interlocked.Increment(ref failures); failed.Set(); };
                result.StartAuthorizationTimer(TimeSpan.FromMilliseconds(20));

                // Two ticks that find the licence still authorised raise nothing.
                var created = vendor.LicensesCreated;
                while (vendor.LicensesCreated < created + 2)
                    Assert.True(vendor.LicenseCreated.WaitOne(TimeSpan.FromSeconds(10)));
                Assert.Equal(0, failures);

                vendor.NextLicense = () => new AuthorizationError("gone");
                Assert.True(failed.Wait(TimeSpan.FromSeconds(10)));
                Assert.False(result.Authorized);

                result.StopAuthorizationTimer();
                // A tick already under way when the timer stopped may still finish.
                vendor.LicenseCreated.WaitOne(TimeSpan.FromMilliseconds(100));
                vendor.LicenseCreated.Reset();
                Assert.False(vendor.LicenseCreated.WaitOne(TimeSpan.FromMilliseconds(500)));
            }
        }

        [Fact]
        public void UnlimitedAndErrorLicences()
        {
            var unlimited = new UnlimitedAuthorization();
            Assert.True(unlimited.Authorized);
            Assert.False(unlimited.LimitedNumberOfUses);
            Assert.Equal("Unlimited Licence", unlimited.Report());
            Assert.Equal(string.Empty, unlimited.ExpiryWarning());

            var error = new AuthorizationError("no key");
            Assert.False(error.Authorized);
            Assert.False(error.ProductIsFullyOwned);
            Assert.Equal("no key", error.Error);
            Assert.Equal("Unlicensed. (no key)", error.Report());
            Assert.Equal(error.Report(), error.ExpiryWarning());
        }

        [Fact]
        public void DemoLicencesRunAtZeroAndAlwaysWarn()
        {
            var days = new DemoDaysAuthorization(0);
            Assert.True(days.Authorized);
            Assert.Equal("Demonstration license with 0 days remaining.", days.ExpiryWarning());
            Assert.Equal("Demonstration license with 100 days remaining.", new DemoDaysAuthorization(100).ExpiryWarning());
            var expiredDays = new DemoDaysAuthorization(-1);
            Assert.False(expiredDays.Authorized);
            Assert.Equal("Expired time limited demonstration license.", expiredDays.Report());

            var uses = new DemoUsesAuthorization(0);
            Assert.True(uses.Authorized);
            Assert.True(uses.LimitedNumberOfUses);
            Assert.Equal("Use limited demonstration license with 0 uses remaining.", uses.ExpiryWarning());
            var exhaustedUses = new DemoUsesAuthorization(-1);
            Assert.False(exhaustedUses.Authorized);
            Assert.Equal("Exhausted uses limited demonstration license.", exhaustedUses.ExpiryWarning());
        }

        [Fact]
        public void LeasePeriodWarnsFromThirtyDaysAndExpiresAtZero()
        {
            var plenty = new LeasePeriodAuthorization(31);
            Assert.True(plenty.Authorized);
            Assert.False(plenty.ProductIsFullyOwned);
            Assert.Equal("Lease license with 31 days remaining.", plenty.Report());
            Assert.Equal(string.Empty, plenty.ExpiryWarning());

            var threshold = new LeasePeriodAuthorization(30);
            Assert.True(threshold.Authorized);
            Assert.Equal("Lease license with only 30 days remaining.", threshold.ExpiryWarning());

            var expired = new LeasePeriodAuthorization(0);
            Assert.False(expired.Authorized);
            Assert.Equal("Expired lease license.", expired.ExpiryWarning());
        }

        [Fact]
        public void LeaseUsesWarnsFromTenUsesAndIsExhaustedAtZero()
        {
            var plenty = new LeaseUsesAuthorization(11);
            Assert.True(plenty.Authorized);
            Assert.True(plenty.LimitedNumberOfUses);
            Assert.Equal("Lease license with 11 uses remaining.", plenty.Report());
            Assert.Equal(string.Empty, plenty.ExpiryWarning());

            var threshold = new LeaseUsesAuthorization(10);
            Assert.True(threshold.Authorized);
            Assert.Equal("Lease license with only 10 uses remaining.", threshold.ExpiryWarning());

            var exhausted = new LeaseUsesAuthorization(0);
            Assert.False(exhausted.Authorized);
            Assert.Equal("Exhausted lease license.", exhausted.ExpiryWarning());
        }
    }
}
