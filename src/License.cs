/*
 * Wraps a file-check component to authorize a product license and report its details. The
 * constructor refuses a component whose certificate check fails, disposing it before throwing, and
 * otherwise keeps it until Dispose. Authorize calls ValidateDLL and then CheckLicense; each sends
 * a random value from ProductInfo and subtracts an offset derived from it. The resulting code and
 * out value are then mapped onto Status, Mode, ModeDetails and CheckCodeResult. LogOn and LogOff
 * act only when the component implements INetworkFileCheck. Dispose clears FileCheck, so members
 * that use it must not be called afterwards.
 */
using System;

namespace Garletor.Core.FileCheck
{
    /// <summary>A class that is returned from the Product class</summary>
    public sealed class License : IDisposable
    {
        /// <summary>
        /// Set only by Authorize; before the first Authorize it holds the enum's default value.
        /// </summary>
        private CheckCode _checkCodeResult;

        /// <summary>
        /// Takes ownership of abstractFileCheck: it is disposed here if the certificate check
        /// fails, and otherwise later by Dispose.
        /// </summary>
        internal License(IFileCheck abstractFileCheck, ProductInfo productInfo)
        {
            ProductInfo = productInfo;
            if (!abstractFileCheck.ValidateCertificate())
            {
                abstractFileCheck.Dispose();
                throw new InvalidDigitalSignatureException("Invalid digital signature - The licensing component could not be authenticated. Possible causes:  " +
                                                           "- The licensing component has been modified. " +
                                                           "- The Root Certificate Authorities store is out-of-date. This can be updated through Windows Update.");
            }
            // Stored only after validation passes, so a rejected component is never kept.
            FileCheck = abstractFileCheck;
        }

        /// <summary>Dispose this license</summary>
        public void Dispose()
        {
            // The null check makes repeated Dispose calls harmless, because the second call finds
            // FileCheck already null.
            if (FileCheck != null)
            {
                FileCheck.Dispose();
                FileCheck = null;
            }
        }

        public ProductInfo ProductInfo { get; private set; }
        private IFileCheck FileCheck { get; set; }

        public LicenseMode Mode { get; private set; }

        public LicenseModeDetails ModeDetails { get; private set; }

        public CheckCode CheckCodeResult
        {
            get
            {
                return _checkCodeResult;
            }
        }

        /// <summary>
        /// Written by every Authorize call that returns, and read by Product.Logon to decide
        /// whether logging on is allowed.
        /// </summary>
        public LicenseStatus Status { get; set; }

        /// <summary>
        /// A method to authorize the activation seat, and returns the LicenseStatus class.
        /// </summary>
        [Obsolete("The version of this method is obsolete; It is no longer used in GARLETOR Translation Studio and Server Toolkit. However it is kept in for backwards compatibility with other products. The decrementUsageCounter parameter is now obsolete and ignored")]
        public LicenseStatus Authorize(bool decrementUsageCounter)
        {
            // Forwards to the parameterless overload; decrementUsageCounter is not passed on.
            return Authorize();
        }

        /// <summary>
        /// A method to authorize the activation seat, and returns the LicenseStatus class.
        /// </summary>
        public LicenseStatus Authorize()
        {
            var validateDLL = 0;
            // An exception from the component is wrapped as UnknownError with the original as
            // inner exception. A result other than exactly 1 after offset removal is reported as
            // WrongProduct.
            try
            {
                validateDLL = ValidateDLL();
            }
            catch (Exception e)
            {
                throw new FileCheckException(CheckCode.UnknownError, e);
            }
            if (validateDLL != 1)
            {
                throw new FileCheckException(CheckCode.WrongProduct);

            }

            long buffer = 0;
            var returnValue = 0;
            try
            {
                // buffer receives the component's out value, and returnValue already has the
                // offset removed.
                returnValue = CheckLicense(ref buffer);
            }
            catch (Exception e)
            {
                throw new FileCheckException(CheckCode.UnknownError, e);
            }

            // Rewrites -84 into the pair -4 and 1, so it later matches the NotAuthorized branch
            // for that pair instead of throwing.
            if (returnValue == -84)
            {
                // this is not an error - we just need more information
                returnValue = -4;
                buffer = 1;
            }

            // Enum.Parse accepts a numeric string even when no named member has that value, so
            // unknown codes do not fail here. Both results are stored before the branches below,
            // so they reflect the raw pair even when the method later throws.
            _checkCodeResult = (CheckCode)Enum.Parse(typeof(CheckCode), returnValue.ToString());
            ModeDetails = (LicenseModeDetails)Enum.ToObject(typeof(LicenseModeDetails), buffer);

            // Defaults are set before branching; branches that do not set Mode leave it Permanent.
            Status = LicenseStatus.NotAuthorized;
            Mode = LicenseMode.Permanent;

            // Branches are tested in order and the first match returns. For example, 10000 with
            // buffer 16 on a component that is not INetworkFileCheck skips the Exported branch and
            // lands in the next one as Demo.
            if (returnValue == 10000 &&
                (buffer == 2 ||
                 buffer == 4))
            {
                Status = LicenseStatus.Authorized;
                return LicenseStatus.Authorized;
            }
            if (returnValue == 10000 &&
                buffer == 16 && FileCheck is INetworkFileCheck)
            {
                Mode = LicenseMode.Exported;
                Status = LicenseStatus.Authorized;
                return LicenseStatus.Authorized;
            }
            // Apart from excluding -313, this branch ignores the code. For example, -5 with buffer
            // 15 returns Authorized in Demo mode.
            if (returnValue != -313 &&
                (buffer == 15 ||
                 buffer == 16 || 
                 buffer == 17))
            {
                
                Mode = LicenseMode.Demo;
                Status = LicenseStatus.Authorized;
                return LicenseStatus.Authorized;
            }
            // The condition returnValue >= 0 admits both 0 and 10000.
            if (returnValue >= 0 &&
                (buffer == 5 ||
                buffer == 6 ||
                buffer == 7))
            {
                Mode = LicenseMode.Demo;
                Status = LicenseStatus.Authorized;
                return LicenseStatus.Authorized;
            }
            if (returnValue >= 0 &&
                (buffer == 3 ||
                 buffer == 13))
            {
                Mode = LicenseMode.Lease;
                Status = LicenseStatus.Authorized;
                return LicenseStatus.Authorized;
            }
            // This branch also catches the rewritten -84 case.
            if (returnValue == -4 &&
                buffer == 1)
            {
                Status = LicenseStatus.NotAuthorized;
                return LicenseStatus.NotAuthorized;
            }
            if (returnValue == -5 &&
                buffer == 9)
            {
                Mode = LicenseMode.Demo;
                Status = LicenseStatus.DemoExpired;
                return LicenseStatus.DemoExpired;
            }

            if (returnValue == -6 &&
                buffer == 10)
            {
                Mode = LicenseMode.Demo;
                Status = LicenseStatus.DemoExpired;
                return LicenseStatus.DemoExpired;
            }

            if (returnValue == -7 &&
                buffer == 11)
            {
                Mode = LicenseMode.Lease;
                Status = LicenseStatus.LeaseExpired;
                return LicenseStatus.LeaseExpired;
            }

            // Any -313 reaches this point, since every earlier branch either excludes it or
            // requires 10000 or a non-negative code. It yields ExportExpired.
            if (returnValue == -313 ||
                (returnValue == -313 &&
                buffer == 17))
            {
                Mode = LicenseMode.Exported;
                Status = LicenseStatus.ExportExpired;
                return LicenseStatus.ExportExpired;
            }
            // Some codes fall through every pair above. For example, -5 with buffer 3 is not
            // non-negative and is not paired with 9, so it is listed below and gives
            // NotAuthorized. Any unlisted code other than 10000 throws with that code.
            if (returnValue != 10000)
            {
                if (returnValue == -88 ||
                    returnValue == -25 ||
                    returnValue == -7 ||
                    returnValue == -6 ||
                    returnValue == -5 ||
                    returnValue == -4 ||
                    returnValue == 0)
                {
                    Status = LicenseStatus.NotAuthorized;
                    return LicenseStatus.NotAuthorized;
                }
                throw new FileCheckException(returnValue);
            }
            // Only 10000 with a buffer not matched above gets here; for example, buffer 0 gives
            // Authorized in Permanent mode.
            Status = LicenseStatus.Authorized;
            return LicenseStatus.Authorized;
        }

        /// <summary>
        /// Does nothing for components that do not implement INetworkFileCheck. A negative result
        /// throws, and zero or positive results are ignored. The random value is drawn with bounds
        /// 1 and 1500 and sent with its checksum.
        /// </summary>
        internal void LogOn()
        {
            if (FileCheck is INetworkFileCheck)
            {
                var checkLogonBufferIn = ProductInfo.GenerateRandomValue(1, 1500);
                var checkLogonBufferOut = ProductInfo.CalculateChecksum(checkLogonBufferIn);
                var retVal = (FileCheck as INetworkFileCheck).LogUserOn(checkLogonBufferIn, checkLogonBufferOut);
                if (retVal < 0)
                {
                    throw new FileCheckException(retVal);
                }
            }
        }

        /// <summary>
        /// Mirrors LogOn, but draws the random value with bounds 1 and 500.
        /// </summary>
        internal void LogOff()
        {
            if (FileCheck is INetworkFileCheck)
            {
                var checkLogoffBufferIn = ProductInfo.GenerateRandomValue(1, 500);
                var checkLogoffBufferOut = ProductInfo.CalculateChecksum(checkLogoffBufferIn);
                var retVal = (FileCheck as INetworkFileCheck).LogUserOff(checkLogoffBufferIn, checkLogoffBufferOut);
                if (retVal < 0)
                {
                    throw new FileCheckException(retVal);
                }
            }
        }

        /// <summary>
        /// If this is a server licence or not
        /// </summary>
        public bool IsServerLicense
        {
            get
            {
                return FileCheck is INetworkFileCheck;
            }
        }

        /// <summary>
        /// The offset must be computed before the call, because the ref argument is overwritten
        /// with the component's out value. For example, with an offset of 200, a component result
        /// of 10200 comes back as 10000.
        /// </summary>
        private int CheckLicense(ref long outValue)
        {
            // generate a random value and calculate the offset from it
            // subtract the offset from the return value
            var retVal = ProductInfo.GenerateRandomValue(50, 500);
            var offset =ProductInfo.CalculateOffset(retVal);
            var returnValue = FileCheck.CheckLicense(ref retVal);
            outValue = retVal;
            returnValue = returnValue - offset;
            return returnValue;
        }

        /// <summary>
        /// Unlike CheckLicense and ValidateDLL, no offset is subtracted from the result.
        /// </summary>
        private int AuditLicense(ref long outValue)
        {
            var randomValue = ProductInfo.GenerateRandomValue(50, 500);
            var returnValue = FileCheck.AuditLicense(ref randomValue);
            outValue = randomValue;
            return returnValue;
        }

        /// <summary>
        /// Authorize accepts only a result of 1 from this method.
        /// </summary>
        private int ValidateDLL()
        {
            // Call ValidateDLL in the DLL.
            var customerNumber = ProductInfo.CustomerNumber;
            var productId = ProductInfo.ProductId;
            var inOut = ProductInfo.GenerateRandomValue(1, 5000);
            var offSet = ProductInfo.CalculateOffset(inOut);
            var retVal = FileCheck.ValidateDLL(customerNumber, productId, ref inOut);
            retVal = retVal - offSet;
            return retVal;

        }

        /// <summary>
        /// Whether the product is authorizated for a particular module or not
        /// </summary>
        public bool IsModuleActive(int module)
        {
            return FileCheck.IsModuleActive(module);
        }

        /// <summary>Return the uses count for a specific counter</summary>
        public long GetUsesCount(long counter)
        {
            // Negative results throw; zero and positive results are returned as the count.
            var retVal = FileCheck.ViewUses(counter);
            if (retVal < 0)
            {
                throw new FileCheckException(retVal);
            }
            return retVal;
        }

        /// <summary>Returns the number of uses of the product.</summary>
        public long GetDemoUsesCount()
        {
            // Behaves the same as GetUsesCount(1).
            var retVal = FileCheck.ViewUses(1);
            if (retVal < 0)
            {
                throw new FileCheckException(retVal);
            }
            return retVal;
        }

        /// <summary>Returns the expiration date for the product</summary>
        public DateTime GetDemoExpirationDate()
        {
            long day = 0;
            long month = 0;
            long year = 0;
            // The component fills month, day and year through ref. A year of 0 is reported as a
            // FileCheckException carrying CheckCode.OK and a resource message, not as a date.
            var retVal = FileCheck.ViewExpirationDate(ref month, ref day, ref year);
            if (retVal < 0)
            {
                throw new FileCheckException(retVal);
            }
            if (year == 0)
            {
                throw new FileCheckException(CheckCode.OK, Resources.NoExpirationDateAvailable);
            }
            // The DateTime constructor throws ArgumentOutOfRangeException if the returned month or
            // day is out of range.
            var expDate = new DateTime((int)year, (int)month, (int)day);
            return expDate;
        }

        /// <summary>Returns the "General Purpose" value stored in the DLL.</summary>
        public long GetGeneralPurposeData()
        {
            long generalPurposeData = 0;
            var retVal = FileCheck.GetGeneralPurpose(ref generalPurposeData);
            // Here only 0 counts as success, whereas ViewUses accepts any non-negative result.
            if (retVal != 0)
            {
                throw new FileCheckException(retVal);
            }
            return generalPurposeData;
        }

        /// <summary>Stores a value as the "General Purpose" value in the DLL.</summary>
        public void SetGeneralPurposeData(long value)
        {
            // The stored value is sent together with a random value and its checksum; any non-zero
            // result throws.
            var randomValue = ProductInfo.GenerateRandomValue(50, 500);
            var checksum = ProductInfo.CalculateChecksum(randomValue);
            var retVal = FileCheck.PutGeneralPurpose(value, randomValue, checksum);
            if (retVal != 0)
            {
                throw new FileCheckException(retVal);
            }
        }

        /// <summary>
        /// Returns the host of a node locked license
        /// </summary>
        /// <returns>The host or null if this product is using a server license</returns>
        public string GetHostName()
        {
            // Components that do not implement INodeLockFileCheck give null. Otherwise the result
            // is whatever the component wrote into a 1024-capacity buffer.
            var nlfc = FileCheck as INodeLockFileCheck;

            if (nlfc == null)
            {
                return null;
            }

            var sb = new System.Text.StringBuilder(1024);
            nlfc.GetHostName(sb);
            return sb.ToString();
        }

        /// <summary>
        /// Returns the maximum amount of users for this product if a server license is used
        /// </summary>
        public int GetMaxNumberOfUsers()
        {
            var nfc = FileCheck as INetworkFileCheck;
            // Returns 0 in Exported mode even for a network component. Mode is set only by
            // Authorize, so the result depends on the last Authorize call.
            if (nfc != null && Mode != LicenseMode.Exported)
            {
                return nfc.GetMaxNumberOfUsers();
            }
            return 0;
        }

        /// <summary>
        /// Returns the amount of concurrent users for this product if a server license is used
        /// </summary>
        public int GetConcurrentUsers()
        {
            // Unlike GetMaxNumberOfUsers, this does not check Mode.
            var nfc = FileCheck as INetworkFileCheck;
            if (nfc != null)
            {
                return nfc.GetConcurrentUsers();
            }
            return 0;
        }
    }
}
