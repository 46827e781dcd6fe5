using System;
using System.Text;

namespace Garletor.Core.FileCheck
{
    /// <summary>
    /// The main class to use in the FileCheck library. This is the only class that needs to be created
    /// in order to access the product. The license is returned by calling GetLicense.
    /// </summary>
    public sealed class Product : IDisposable
    {
        /// <summary>
        /// Create a product
        /// </summary>
        /// <param name="abstractFileCheck">The file check</param>
        /// <param name="productInfo"> </param>
        public Product(IFileCheck abstractFileCheck, ProductInfo productInfo)
        {
            if (abstractFileCheck == null)
            {
                throw new ArgumentNullException("abstractFileCheck");
            }
            if (productInfo == null)
            {
                throw new ArgumentNullException("productInfo");
            }
            FileCheck = abstractFileCheck;
            ProductInfo = productInfo;
            // License validates the certificate and disposes the file check if that fails. The
            // exception then leaves _licence null, and the finalizer does nothing.
            _licence = new License(FileCheck, ProductInfo);
        }

        /// <summary>
        /// Property used to determine how a product version is activated (Uses unlocking key, InternetActivated or LicenseCertificate)
        /// </summary>
        public ActivationMethods ActivationMethod
        {
            get
            {
                var activationMethod = FileCheck.GetActivationMethod();
                // Parsing a numeric string keeps numbers ActivationMethods does not define,
                // instead of throwing.
                return (ActivationMethods)Enum.Parse(typeof(ActivationMethods), activationMethod.ToString());
            }
        }

        /// <summary>
        /// Determines if this product uses a license key or unlocking key
        /// </summary>
        public bool UsesLicenseCertificate
        {
            get { return FileCheck.UsesLicenseCertificate(); }
        }

        /// <summary>
        /// Returns a License reference based on whether licence has been retrieved or not.
        /// </summary>
        /// <returns>License</returns>
        public License GetLicense()
        {
            // Authorize runs on every call. The seat is logged on only once per Product, until
            // ReturnLicense logs it off.
            _licence.Authorize();
            if (!_loggedIntoLicense)
            {
                _licence.LogOn();
                // Set only after LogOn returns. If LogOn throws, the next call tries again.
                _loggedIntoLicense = true;
            }

            return _licence;
        }

        /// <summary>
        /// Log on a product. The Status has to be Authorized.
        /// </summary>
        /// <returns>True if succeeded logging on</returns>
        public bool Logon()
        {
            // Reads the Status left by the last Authorize. Before any Authorize call it holds its
            // default, and only Authorized passes.
            if (_licence.Status != LicenseStatus.Authorized)
            {
                return false;
            }

            if (!_loggedIntoLicense)
            {
                _licence.LogOn();
                _loggedIntoLicense = true;
            }

            return _loggedIntoLicense;
        }

        /// <summary>
        /// Returns a License reference based on whether licence has been retrieved or not 
        /// without consuming a seat and the usages.
        /// NOTE: Should only be used for the validation of a certificate.
        /// </summary>
        /// <returns>License</returns>
        public License GetLicenseWithoutConsumingSeatsOrUsages()
        {
            // No LogOn happens here, so a later ReturnLicense has nothing to log off.
            _licence.Authorize();
            return _licence;
        }

        /// <summary>
        /// Return the License. Should be called when the application stops execution.
        /// </summary>
        public void ReturnLicense()
        {
            // Only logs off a seat this Product logged on, so a second call is a no-op.
            if (_loggedIntoLicense)
            {
                _licence.LogOff();
                _loggedIntoLicense = false;
            }
        }

        /// <summary>
        /// Use this code to activate the product via the internet
        /// </summary>
        /// <param name="licenseCode">The license code received from the vendor</param>
        /// <param name="proxyPort">The proxy server in serveraddress[:port] format</param>
        /// <param name="portNumber">Port number to use for connecting to the activation server. Use 80 or 443 normally.</param>
        public void InternetActivate(string licenseCode, string proxyPort, int portNumber)
        {
            // With no proxy, null is passed. Otherwise the builder has room for 1024 characters.
            StringBuilder buffer = null;

            if (!string.IsNullOrEmpty(proxyPort))
            {
                buffer = new StringBuilder(1024);
                buffer.Append(proxyPort);
            }

            // Any nonzero result throws, positive ones included.
            var retVal = FileCheck.InternetActivate(licenseCode, buffer, portNumber);
            if (retVal != 0)
            {
                throw new FileCheckException(retVal);
            }
        }

        /// <summary>
        /// InternetDeactivate. Use this Method to deactivate your product via the internet. 
        /// You will receive the Proof of Removal Code. Please save this code since we cannot provide this code for you later.
        /// </summary>
        /// <param name="licenseCode">The license code that you received from us</param>
        /// <param name="proxyPort">The proxy server in serveraddress[:port] format</param>
        /// <param name="portNumber">Port number to use for connecting to the activation server. Use 80 or 443 normally.</param>
        public void InternetDeactivate(string licenseCode, string proxyPort, long portNumber)
        {
            StringBuilder buffer = null;

            if (!string.IsNullOrEmpty(proxyPort))
            {
                buffer = new StringBuilder(1024);
                buffer.Append(proxyPort);
            }

            // Deactivation calls the component's ReturnLicense, not this class's ReturnLicense,
            // which only logs off.
            var retVal = FileCheck.ReturnLicense(licenseCode, buffer, portNumber);
            if (retVal != 0)
            {
                throw new FileCheckException(retVal);
            }
        }

        /// <summary>
        /// Use this method to get the installation ID if you try to activate the product without the Internet
        /// </summary>
        public string GetInstallationID()
        {
            var buffer = new StringBuilder(1024);
            var retVal = FileCheck.DisplayInstallationID(buffer);
            // Only negative results throw; positive ones are accepted.
            if (retVal < 0)
            {
                throw new FileCheckException(retVal);
            }
            return buffer.ToString();
        }

        /// <summary>
        /// Use this method to activate a product without the Internet
        /// </summary>
        public void Activate(string unlockCode)
        {
            var retVal = FileCheck.InstallLicense(unlockCode);
            if (retVal != 0)
            {
                throw new FileCheckException(retVal);
            }
        }

        /// <summary>
        /// To remove the license that was activated via the unlock code, this method must be called.
        /// </summary>
        [Obsolete]
        public ProofOfRemovalCode Deactivate()
        {
            var code = ActivationMethod;
            // Server licenses pass whatever the activation method is.
            if (code != ActivationMethods.UnlockingKey &&
                !(FileCheck is INetworkFileCheck))
            {
                throw new FileCheckException(CheckCode.OK, Resources.OnlyUnlockKey);
            }

            var buffer = new StringBuilder(1024);
            var retVal = FileCheck.RemoveLicense(buffer);
            if (retVal != 0)
            {
                throw new FileCheckException(retVal);
            }

            return new ProofOfRemovalCode(buffer.ToString());
        }

        /// <summary>
        /// Use this method to deactivate a product that was internet activated.
        /// </summary>
        /// <param name="licenseNumber">Activation license number to deactivate</param>
        /// <returns>DeactivationCertificateCode</returns>
        public DeactivationCertificateCode Deactivate(string licenseNumber)
        {
            // ActivationMethod queries the component on each read.
            switch (ActivationMethod)
            {
                case ActivationMethods.InternetActivated:
                case ActivationMethods.LicenceCertificate:
                    break;
                default:
                    if (!(FileCheck is INetworkFileCheck))
                    {
                        throw new FileCheckException(CheckCode.OK, Resources.OnlyInternetActivation);
                    }
                    break;
            }

            var buffer = new StringBuilder(1024);
            var retVal = FileCheck.ExportLicense(licenseNumber, buffer);
            if (retVal != 0)
            {
                throw new FileCheckException(retVal);
            }

            return new DeactivationCertificateCode(buffer.ToString());
        }

        /// <summary>
        /// Returns the computer id for this computer
        /// </summary>
        public string GetComputerID()
        {
            var buffer = new StringBuilder(1024);
            var retVal = FileCheck.GetComputerID(buffer);
            if (retVal < 0)
            {
                throw new FileCheckException(retVal);
            }

            return buffer.ToString();
        }

        /// <summary>
        /// Returns an AuthorizationNumber, if this is not a Borrowable Server License, an empty string will be returned
        /// </summary>
        public string AuthorizeBorrowingLicenseSeat(string authorizationRequestNumber, int noOfDays)
        {
            var buffer = new StringBuilder(1024);
            var nfc = FileCheck as INetworkFileCheck;
            if (nfc != null)
            {
                var retVal = nfc.AuthorizeLicenseSeat(authorizationRequestNumber, buffer, noOfDays);
                if (retVal < 0)
                {
                    throw new FileCheckException(retVal);
                }

                return buffer.ToString();
            }
            // An empty string is also returned for node-lock checks, not only for server licenses
            // that cannot be borrowed.
            return string.Empty;
        }

        /// <summary>
        /// Returns a request number, if this is not a Borrowable Server License, an empty string will be returned
        /// </summary>
        public string DisplayBorrowingRequestNumber()
        {
            var buffer = new StringBuilder(1024);
            var nfc = FileCheck as INetworkFileCheck;
            if (nfc != null)
            {
                var retVal = nfc.DisplayRequestNumber(buffer);
                if (retVal < 0)
                {
                    throw new FileCheckException(retVal);
                }
                return buffer.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Sets the license certificate for the pooled network license
        /// </summary>
        public void BorrowLicenseSeat(string authorizationNumber)
        {
            var nfc = FileCheck as INetworkFileCheck;
            // On a node-lock check this does nothing and reports no error.
            if (nfc != null)
            {
                var retVal = nfc.ExportLicenseSeat(authorizationNumber);
                if (retVal < 0)
                {
                    throw new FileCheckException(retVal);
                }
            }
        }
        /// <summary>
        /// Returns the Borrowed seat for this product
        /// </summary>
        public void ReturnBorrowedLicenseSeat()
        {
            var nfc = FileCheck as INetworkFileCheck;
            if (nfc != null)
            {
                var retVal = nfc.ReturnLicenseSeat();
                if (retVal < 0)
                {
                    throw new FileCheckException(retVal);
                }
            }
        }
        /// <summary>
        /// Returns the DLL file version
        /// </summary>
        public int ReturnDLLVersion()
        {
            return FileCheck.ReturnVersion();
        }
        /// <summary>
        /// Returns the service file version
        /// </summary>
        public int ReturnServiceVersion()
        {
            return FileCheck.GetServiceVersion();
        }
        /// <summary>
        /// The finalizer still logs off and disposes the license. Exceptions are swallowed in
        /// Dispose, because one escaping a finalizer ends the process.
        /// </summary>
        ~Product()
        {
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            // The flag is set before any work, so a second call, or one after a failure, does
            // nothing.
            if (!_disposed)
            {
                _disposed = true;
                if (_licence != null)
                {
                    try
                    {
                        ReturnLicense();
                    }
                    catch
                    {
                        //we dont care if this fails.
                    }
                    // The license shares this Product's file check, so that check is disposed here
                    // too.
                    _licence.Dispose();
                    _licence = null;
                }
            }
        }

        private License _licence;
        private bool _loggedIntoLicense;
        private bool _disposed;
        public void Dispose()
        {
            // Take yourself off the Finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private IFileCheck FileCheck { get; set; }

        public ProductInfo ProductInfo { get; private set; }
    }
}
