/*
 * Exercises the component classes mostly without a Product. The tests cover loading and path
 * checks, the server name written to the registry, the signature check a Product makes, raw return
 * values and module bounds. Most tests load libfilechk.so beside the test assembly through
 * StandIn.Path and dispose the check with using.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Garletor.Core.FileCheck.Tests
{
    public class ComponentTests
    {
        [Fact]
        public void LoadsANodeLockComponent()
        {
            // Location returns the path exactly as given, and ValidateCertificate passes for this
            // file.
            using (var check = new NodeLockFileCheck(StandIn.Path, false))
            {
                Assert.Equal(StandIn.Path, check.Location);
                Assert.True(check.ValidateCertificate());
            }
        }

        [Fact]
        public void RefusesAnEmptyPathAndAFileThatIsNoComponent()
        {
            var directory = AppDomain.CurrentDomain.BaseDirectory;

            // Both check types refuse, with ArgumentException from the constructor, an empty or
            // null path and files that are not a licensing component.
            Assert.Throws<ArgumentException>(() => new NodeLockFileCheck("", false));
            Assert.Throws<ArgumentException>(() => new NetworkFileCheck(null, null));
            Assert.Throws<ArgumentException>(() => new NodeLockFileCheck(Path.Combine(directory, "xunit.runner.json"), false));
            Assert.Throws<ArgumentException>(() => new NodeLockFileCheck(Path.Combine(directory, "libwinapi.so"), false));
        }

        [Fact]
        public void NetworkCheckStoresTheServerNameInTheRegistry()
        {
            // Building the server check writes the name under the NalServ service parameters in
            // HKLM, and the key is read while the check is still alive.
            using (new NetworkFileCheck(StandIn.Path, "LICSERVER"))
            using (var parameters = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\NalServ\Parameters"))
            {
                Assert.Equal("LICSERVER", parameters.GetValue("ServerName"));
            }
        }

        [Fact]
        public void AnUnsignedComponentIsRefusedWhenTheProductIsMade()
        {
            // Unlike the other tests, no second argument is passed here. The
            // InvalidDigitalSignatureException then comes when the Product is built, not when the
            // check is constructed.
            var check = new NodeLockFileCheck(StandIn.Path);

            Assert.Throws<InvalidDigitalSignatureException>(() => new Product(check, StandIn.ProductInfo()));
        }

        [Fact]
        public void CallsReachTheComponent()
        {
            using (var check = new NetworkFileCheck(StandIn.Path, null))
            {
                long value = 0;
                // These are raw returns with no Product in between. CheckLicense answers 3,
                // written as -4 + 7, and sets value to 1, which GetMaxUserStatistic then receives.
                // Several of these calls go beyond IFileCheck and INetworkFileCheck.
                Assert.Equal(-4 + 7, check.CheckLicense(ref value));
                Assert.Equal(1, value);
                Assert.Equal(100, check.DisplayVersion());
                Assert.Equal(0, check.IsServerLocal());
                Assert.Equal(0, check.GetMaxUserStatistic(ref value));
                Assert.Equal(-10, check.AuditLicense(ref value));
                Assert.Equal(-10, check.SubtractUses(1, 1));
                Assert.Equal(-10, check.LogUserOff(1, 1));
            }
        }

        [Fact]
        public void NetworkModulesAreNumberedOneTo64()
        {
            using (var check = new NetworkFileCheck(StandIn.Path, null))
            {
                // Module numbers run from 1 to 64: both neighbours throw, while 64 is accepted and
                // answers false.
                Assert.Throws<ArgumentOutOfRangeException>(() => check.IsModuleActive(0));
                Assert.Throws<ArgumentOutOfRangeException>(() => check.IsModuleActive(65));
                Assert.False(check.IsModuleActive(64));
            }
        }
    }
}
