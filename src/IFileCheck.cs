/*
 * Declares the calls a licensing component answers. Most return an int result code and hand data
 * back through ref integers or caller-supplied StringBuilder buffers. Product accepts any
 * implementation, as Program shows with NodeLockFileCheck and NetworkFileCheck, and the owner
 * disposes it.
 */
using System;
using System.Text;

namespace Garletor.Core.FileCheck
{
    /// <summary>
    /// The calls that a <see cref="Product"/> and its <see cref="License"/> make on a licensing component.
    /// </summary>
    public interface IFileCheck : IDisposable
    {
        bool ValidateCertificate();
        /// <summary>
        /// On the component at StandIn.Path, ComponentTests expects this to return 3 and set value
        /// to 1.
        /// </summary>
        int CheckLicense(ref Int64 value);
        int ValidateDLL(Int64 customerNumber, Int64 productNumber, ref Int64 value);
        int AuditLicense(ref Int64 returnValue);
        /// <summary>
        /// NetworkFileCheck accepts module numbers 1 to 64 and throws ArgumentOutOfRangeException
        /// outside that range.
        /// </summary>
        bool IsModuleActive(int module);
        int DisplayInstallationID(StringBuilder installationId);
        int GetComputerID(StringBuilder computerId);
        int GetGeneralPurpose(ref Int64 value);
        int PutGeneralPurpose(Int64 value, Int64 random, Int64 checksum);
        int InternetActivate(string licenseCode, StringBuilder proxyPort, int portNumber);
        int InstallLicense(string unlockCode);
        int RemoveLicense(StringBuilder removalCode);
        int ReturnLicense(string licenseCode, StringBuilder proxyPort, Int64 portNumber);
        int ReturnVersion();
        int ViewExpirationDate(ref Int64 month, ref Int64 day, ref Int64 year);
        int ViewUses(Int64 uses);
        int GetActivationMethod();
        bool UsesLicenseCertificate();
        int ExportLicense(string licenseNumber, StringBuilder certificate);
        int GetServiceVersion();
    }
}
