/*
 * Runs Product and License against the component at StandIn.Path, through both NodeLockFileCheck
 * and NetworkFileCheck, for a product with no licence. Most refusals surface as a
 * FileCheckException whose message ends in the code, so tests match that text. A few throw with
 * CheckCode.OK and a message of their own. Ids are checked only for their form.
 */
using System;
using Xunit;

namespace Garletor.Core.FileCheck.Tests
{
    public class ProductTests
    {
        /// <summary>
        /// This is the message suffix for code -10; it is matched with Contains because the text
        /// before it comes from a resource.
        /// </summary>
        private const string Refused = "(Licensing error: -10)";
        /// <summary>
        /// The pattern is anchored, so an id must be exactly 16 uppercase hex digits.
        /// </summary>
        private const string HexId = "^[0-9A-F]{16}$";

        [Fact]
        public void AuthorizeReportsTheLicenceAsNotAuthorized()
        {
            using (var product = StandIn.NodeLock())
            {
                var license = product.GetLicense();

                // Status stays NotAuthorized while the licence keeps what the component reported:
                // mode details 1 and result -4, a number no CheckCode member names.
                Assert.Equal(LicenseStatus.NotAuthorized, license.Status);
                Assert.Equal(LicenseMode.Permanent, license.Mode);
                Assert.Equal((LicenseModeDetails)1, license.ModeDetails);
                Assert.Equal((CheckCode)(-4), license.CheckCodeResult);
                // Authorize returns the status directly, and reading without consuming gives the
                // same answer.
                Assert.Equal(LicenseStatus.NotAuthorized, product.GetLicenseWithoutConsumingSeatsOrUsages().Authorize());
            }
        }

        [Fact]
        public void AComponentForAnotherProductGivesWrongProduct()
        {
            var productInfo = StandIn.ProductInfo();
            // Only ProductId differs from the expected numbers, and the refusal comes from
            // GetLicense, not from building the Product.
            productInfo.ProductId = 1;
            using (var product = new Product(new NodeLockFileCheck(StandIn.Path, false), productInfo))
            {
                var exception = Assert.Throws<FileCheckException>(() => product.GetLicense());

                Assert.Equal(CheckCode.WrongProduct, exception.CheckCode);
            }
        }

        [Fact]
        public void ServerSeatsAreLoggedOnWithTheProductChecksum()
        {
            var product = StandIn.Network();

            // Logon reports failure as false, whereas GetLicense throws.
            Assert.False(product.Logon());
            // -11, no seat free, is the server's answer to a right checksum; a wrong one gives -12.
            Assert.Contains("(Licensing error: -11)", Assert.Throws<FileCheckException>(() => product.GetLicense()).Message);
            // ReturnLicense runs after the refused GetLicense and before Dispose, the same order
            // Program.Main keeps.
            product.ReturnLicense();
            product.Dispose();
        }

        [Fact]
        public void InternetActivationAndDeactivationAreRefused()
        {
            using (var product = StandIn.NodeLock())
            {
                Assert.Contains(Refused, Assert.Throws<FileCheckException>(() => product.InternetActivate("LICENSE", "proxy:8080", 443)).Message);
                // A null proxy is passed through and still ends in the component's -10, not in an
                // argument exception.
                Assert.Contains(Refused, Assert.Throws<FileCheckException>(() => product.InternetDeactivate("LICENSE", null, 443)).Message);
            }
        }

        [Fact]
        public void OfflineActivationGivesTheInstallationIdAndRefusesTheUnlockCode()
        {
            using (var product = StandIn.NodeLock())
            {
                // The installation id is given before any activation, and Activate then gets -10.
                Assert.Matches(HexId, product.GetInstallationID());
                Assert.Contains(Refused, Assert.Throws<FileCheckException>(() => product.Activate("UNLOCK")).Message);
            }
        }

#pragma warning disable 612
        [Fact]
        public void DeactivationFollowsTheActivationMethodUnlessTheLicenceIsOnAServer()
        {
            using (var nodeLock = StandIn.NodeLock())
            using (var network = StandIn.Network())
            {
                Assert.Contains(Refused, Assert.Throws<FileCheckException>(() => nodeLock.Deactivate()).Message);
                // With a licence code, node lock deactivation is stopped by a guard carrying
                // CheckCode.OK, while this check's activation method is UnlockingKey.
                var guard = Assert.Throws<FileCheckException>(() => nodeLock.Deactivate("LICENSE"));
                Assert.Equal(CheckCode.OK, guard.CheckCode);
                Assert.Contains("Only a licence activated over the internet", guard.Message);
                // On the server check, whose activation method reads -1, both overloads get -10.
                Assert.Contains(Refused, Assert.Throws<FileCheckException>(() => network.Deactivate()).Message);
                Assert.Contains(Refused, Assert.Throws<FileCheckException>(() => network.Deactivate("LICENSE")).Message);
            }
        }
#pragma warning restore 612

        [Fact]
        public void GivesThisComputersId()
        {
            using (var product = StandIn.NodeLock())
            {
                Assert.Matches(HexId, product.GetComputerID());
            }
        }

        [Fact]
        public void BorrowingIsEmptyOnANodeLockCheck()
        {
            using (var product = StandIn.NodeLock())
            {
                // Node lock borrowing gives empty strings, and both borrowing and returning a seat
                // complete without throwing.
                Assert.Equal(string.Empty, product.DisplayBorrowingRequestNumber());
                Assert.Equal(string.Empty, product.AuthorizeBorrowingLicenseSeat("REQUEST", 7));
                product.BorrowLicenseSeat("AUTHORIZATION");
                product.ReturnBorrowedLicenseSeat();
            }
        }

        [Fact]
        public void BorrowingAServerSeatGivesARequestNumberAndIsRefused()
        {
            using (var product = StandIn.Network())
            {
                // Only the server check gives a request number; authorizing, borrowing and
                // returning a seat are then refused with -10.
                Assert.Matches(HexId, product.DisplayBorrowingRequestNumber());
                Assert.Contains(Refused, Assert.Throws<FileCheckException>(() => product.AuthorizeBorrowingLicenseSeat("REQUEST", 7)).Message);
                Assert.Contains(Refused, Assert.Throws<FileCheckException>(() => product.BorrowLicenseSeat("AUTHORIZATION")).Message);
                Assert.Contains(Refused, Assert.Throws<FileCheckException>(() => product.ReturnBorrowedLicenseSeat()).Message);
            }
        }

        [Fact]
        public void VersionsComeFromTheComponent()
        {
            using (var nodeLock = StandIn.NodeLock())
            using (var network = StandIn.Network())
            {
                // Both products load the same file, yet the service version reads 0 through the
                // node lock check and 200 through the server check.
                Assert.Equal(100, nodeLock.ReturnDLLVersion());
                Assert.Equal(0, nodeLock.ReturnServiceVersion());
                Assert.Equal(200, network.ReturnServiceVersion());
            }
        }

        [Fact]
        public void ActivationMethodComesFromTheComponent()
        {
            using (var nodeLock = StandIn.NodeLock())
            using (var network = StandIn.Network())
            {
                Assert.Equal(ActivationMethods.UnlockingKey, nodeLock.ActivationMethod);
                Assert.False(nodeLock.UsesLicenseCertificate);
                // The value -1 has no member name and is kept as it came.
                Assert.Equal((ActivationMethods)(-1), network.ActivationMethod);
            }
        }

        [Fact]
        public void LicenceDetailsOfAnUnlicensedProduct()
        {
            using (var nodeLock = StandIn.NodeLock())
            using (var network = StandIn.Network())
            {
                var license = nodeLock.GetLicenseWithoutConsumingSeatsOrUsages();
                var server = network.GetLicenseWithoutConsumingSeatsOrUsages();

                // The node lock licence answers zeros and an empty host name, and
                // GetDemoExpirationDate throws with CheckCode.OK instead of returning a date.
                Assert.False(license.IsModuleActive(1));
                Assert.Equal(0, license.GetUsesCount(2));
                Assert.Equal(0, license.GetDemoUsesCount());
                Assert.Equal(CheckCode.OK, Assert.Throws<FileCheckException>(() => license.GetDemoExpirationDate()).CheckCode);
                Assert.Equal(string.Empty, license.GetHostName());
                Assert.False(license.IsServerLicense);
                Assert.False(server.IsModuleActive(1));
                // The server licence returns null, not an empty string, for the host name, and it
                // reports no users.
                Assert.Null(server.GetHostName());
                Assert.Equal(0, server.GetMaxNumberOfUsers());
                Assert.Equal(0, server.GetConcurrentUsers());
                Assert.True(server.IsServerLicense);
            }
        }

        [Fact]
        public void GeneralPurposeDataIsKept()
        {
            using (var product = StandIn.NodeLock())
            {
                var license = product.GetLicenseWithoutConsumingSeatsOrUsages();

                license.SetGeneralPurposeData(4242);

                // The value written is read back unchanged through the same License.
                Assert.Equal(4242, license.GetGeneralPurposeData());
            }
        }
    }
}
