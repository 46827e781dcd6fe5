/*
 * Wraps a license-checking library behind a fixed set of calls, loading it either as a managed
 * assembly reached by reflection or as a native DLL reached through its exported functions. Each
 * constructor loads the library, then binds every function by name into a typed delegate field, so
 * a missing function stops construction rather than failing later. The public methods first pass
 * through the shared LicenceAPICall throttle, then invoke the matching delegate and return its
 * integer status unchanged. ValidateCertificate separately checks the library file's Authenticode
 * signature against two certificates stored as resources. Dispose releases the native handle when
 * one was loaded.
 */
namespace Garletor.Core.FileCheck
{
    using Garletor.Core.FileCheck.Security;
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;

    /// <summary>
    /// Provides an abstraction around filechk.dlls to allow different provider versions to exposes.
    /// </summary>
    public abstract class AbstractFileCheck : IFileCheck, IDisposable
    {
        // Licensing tends to get called in heavy batches so we delay the calling by the time of the API call in order to prevent 
        // exceptions that might interrupt your program
        internal static class LicenceAPICall
        {
            /// <summary>
            /// Tick stamp of the last throttled call; it is static, so every instance and thread
            /// shares one spacing clock, starting from when the type is first used.
            /// </summary>
            private static long LastTimeCall = DateTime.Now.Ticks;
            /// <summary>
            /// Minimum gap between licensing calls, in DateTime ticks (one tick is 100 ns).
            /// </summary>
            public static readonly long APICallDelay = 0;

            public static void Delay()
            {
                if (APICallDelay > 0)
                {
                    // The remaining wait is the required gap minus the time already elapsed. For
                    // example, with a delay of 10000 ticks and a previous call 4000 ticks ago,
                    // delta is 6000 and the thread sleeps 6000 ticks; if 12000 ticks have passed,
                    // delta is negative and there is no sleep.
                    long delta = (APICallDelay) - (DateTime.Now.Ticks - LastTimeCall);
                    if (delta > 0)
                    {
                        System.Threading.Thread.Sleep(TimeSpan.FromTicks(delta));
                    }
                    // The stamp is taken after any sleep, so the next gap is measured from when
                    // this call was let through.
                    LastTimeCall = DateTime.Now.Ticks;
                }
            }
        }

        /// <summary>
        /// Each delegate matches one library function: ref long passes the address of a 64-bit
        /// integer the callee may write, and StringBuilder arguments are buffers the callee fills,
        /// so callers must give them enough capacity.
        /// </summary>
        internal delegate int _AuditLicenseDelegate(ref long returnValue);
        internal delegate int _CheckFlagsDelegate(ref long parmModuleNumber);
        internal delegate int _CheckLicenseDelegate(ref long parmValue);
        internal delegate int _DisplayInstallationIDDelegate(StringBuilder parmInstallationID);
        internal delegate int _DisplayVersionDelegate();
        internal delegate int _ExportLicenseDelegate(string licenseNumber, StringBuilder certificate);
        internal delegate int _GetActivationMethodDelegate();
        internal delegate int _GetComputerIDDelegate(StringBuilder parmComputerID);
        internal delegate int _GetGeneralPurposeDelegate(ref long parmValue);
        internal delegate int _GetServiceVersionDelegate();
        internal delegate int _InstallLicenseDelegate(string parmUnlockCode);
        internal delegate int _InternetActivateDelegate(string parmLicenseCode, StringBuilder parmProxyPort, int parmPortNumber);
        internal delegate int _PutGeneralPurposeDelegate(ref long parmValue, ref long parmRandomNumber, ref long parmChecksum);
        internal delegate int _RemoveLicenseDelegate(StringBuilder parmRemovalCode);
        internal delegate int _ReturnLicenseDelegate(string parmLicenseCode, StringBuilder parmProxyPort, long parmPortNumber);
        internal delegate int _ReturnVersionDelegate();
        internal delegate int _SubtractUsesDelegate(ref long parmUses, ref long parmUsesNum);
        internal delegate bool _UsesLicenseCertificateDelegate();
        internal delegate int _ValidateDLLDelegate(ref long customerNumber, ref long productNumber, ref long parmValue);
        internal delegate int _ViewExpirationDateDelegate(ref long parmReturnMonth, ref long parmReturnDay, ref long parmReturnYear);
        internal delegate int _ViewUsesDelegate(ref long parmUses);

        /// <summary>
        /// Set only by the server-name constructor.
        /// </summary>
        private string _netBiosServerName;
        /// <summary>
        /// Set only when the managed load succeeds; GenerateWin32Delegate uses it to choose
        /// reflection binding over export lookup.
        /// </summary>
        private Assembly fileCheckAssembly;
        private Type fileCheckType;
        /// <summary>
        /// The object that every reflection-bound delegate is invoked on.
        /// </summary>
        private Object instance = null;
        /// <summary>
        /// When false, ValidateCertificate returns true without checking anything.
        /// </summary>
        private readonly bool _validateCertificate;

        /// <summary>
        /// Bound once in a constructor and then called by the public wrapper methods of the same
        /// name.
        /// </summary>
        internal _AuditLicenseDelegate _AuditLicense;
        internal _CheckFlagsDelegate _CheckFlags;
        internal _CheckLicenseDelegate _CheckLicense;
        internal _DisplayInstallationIDDelegate _DisplayInstallationID;
        internal _DisplayVersionDelegate _DisplayVersion;
        internal _ExportLicenseDelegate _ExportLicense;
        internal _GetActivationMethodDelegate _GetActivationMethod;
        internal _GetComputerIDDelegate _GetComputerID;
        internal _GetGeneralPurposeDelegate _GetGeneralPurpose;
        internal _GetServiceVersionDelegate _GetServiceVersion;
        internal _InstallLicenseDelegate _InstallLicense;
        internal _InternetActivateDelegate _InternetActivate;
        internal _PutGeneralPurposeDelegate _PutGeneralPurpose;
        internal _RemoveLicenseDelegate _RemoveLicense;
        internal _ReturnLicenseDelegate _ReturnLicense;
        internal _ReturnVersionDelegate _ReturnVersion;
        internal _SubtractUsesDelegate _SubtractUses;
        internal _UsesLicenseCertificateDelegate _UsesLicenseCertificate;
        internal _ValidateDLLDelegate _ValidateDLL;
        internal _ViewExpirationDateDelegate _ViewExpirationDate;
        internal _ViewUsesDelegate _ViewUses;

        /// <summary>
        /// Loads the DLL into memory.
        /// </summary>
        /// <param name="dllname">DLL name</param>
        /// <returns>Handle to the loaded DLL</returns>
        [DllImport("kernel32.dll")]
        internal static extern IntPtr LoadLibrary(string dllname);

        /// <summary>
        /// Free the DLL from memory.
        /// </summary>
        /// <param name="handle">Handle returned by <see cref="LoadLibrary"/> since it was called.</param>
        [DllImport("kernel32.dll")]
        internal static extern IntPtr FreeLibrary(IntPtr handle);

        /// <summary>
        /// Retrieves the address of an exported function or variable from the specified DLL.
        /// </summary>
        /// <param name="hModule">Handle to the DLL module that contains the function or variable.</param>
        /// <param name="procname">Function or variable name..</param>
        /// <returns>IntPtr representing the address of the exported function or variable.</returns>
        [DllImport("kernel32.dll")]
        internal static extern IntPtr GetProcAddress(IntPtr hModule, string procname);


        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractFileCheck"/> class.
        /// </summary>
        /// <param name="fileCheckDll">Path to FileCheck.dll library.</param>
        protected AbstractFileCheck(string fileCheckDll)
            : this(fileCheckDll, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractFileCheck"/> class with the option to not validate the certificate.
        /// </summary>
        /// <param name="fileCheckDll">Path to FileCheck.dll library.</param>
        /// <param name="validateCertificate">If passed in as false, it will skip FileCheck.dll certificate validation.</param>
        protected AbstractFileCheck(string fileCheckDll, bool validateCertificate)
        {
            // Stored before any loading, so the setting is in place even if construction throws
            // afterwards.
            _validateCertificate = validateCertificate;

            if (string.IsNullOrEmpty(fileCheckDll))
            {
                throw new ArgumentException("No filechck.dll specified");
            }
            
            Location = fileCheckDll;
            
            // A managed load is tried first, and the catch-all sends every failure inside this
            // block, including the ArgumentExceptions thrown here, to the native LoadLibrary
            // fallback.
            try
            {
                fileCheckAssembly = Assembly.LoadFile(fileCheckDll);
                // The first public type the assembly exports is taken as the implementation class.
                fileCheckType = fileCheckAssembly.GetExportedTypes().FirstOrDefault();

                if (fileCheckType == null)
                {
                    throw new ArgumentException("Invalid filechck.dll");
                }

                // The type needs a public parameterless constructor for this to succeed.
                instance = Activator.CreateInstance(fileCheckType);
                if (instance == null)
                {
                    throw new ArgumentException("Invalid filechck.dll");
                }
            }
            catch
            {
                // The native fallback; a zero handle means the file could not be loaded as a DLL
                // either.
                Library = LoadLibrary(fileCheckDll);
                if (Library == IntPtr.Zero)
                {
                    throw new ArgumentException("Invalid filechck.dll");
                }
            }

            // Binding every function here means a library that lacks any of them fails
            // construction with an exception instead of failing at the first call.
            _CheckLicense = (_CheckLicenseDelegate)GenerateWin32Delegate("CheckLicense", typeof(_CheckLicenseDelegate));
            _ValidateDLL = (_ValidateDLLDelegate)GenerateWin32Delegate("ValidateDLL", typeof(_ValidateDLLDelegate));
            _AuditLicense = (_AuditLicenseDelegate)GenerateWin32Delegate("AuditLicense", typeof(_AuditLicenseDelegate));
            _CheckFlags = (_CheckFlagsDelegate)GenerateWin32Delegate("CheckFlags", typeof(_CheckFlagsDelegate));
            _DisplayInstallationID = (_DisplayInstallationIDDelegate)GenerateWin32Delegate("DisplayInstallationID", typeof(_DisplayInstallationIDDelegate));
            _DisplayVersion = (_DisplayVersionDelegate)GenerateWin32Delegate("DisplayVersion", typeof(_DisplayVersionDelegate));
            _GetComputerID = (_GetComputerIDDelegate)GenerateWin32Delegate("GetComputerID", typeof(_GetComputerIDDelegate));
            _GetGeneralPurpose = (_GetGeneralPurposeDelegate)GenerateWin32Delegate("GetGeneralPurpose", typeof(_GetGeneralPurposeDelegate));
            _InternetActivate = (_InternetActivateDelegate)GenerateWin32Delegate("InternetActivate", typeof(_InternetActivateDelegate));
            _InstallLicense = (_InstallLicenseDelegate)GenerateWin32Delegate("InstallLicense", typeof(_InstallLicenseDelegate));
            _PutGeneralPurpose = (_PutGeneralPurposeDelegate)GenerateWin32Delegate("PutGeneralPurpose", typeof(_PutGeneralPurposeDelegate));
            _RemoveLicense = (_RemoveLicenseDelegate)GenerateWin32Delegate("RemoveLicense", typeof(_RemoveLicenseDelegate));
            _ReturnLicense = (_ReturnLicenseDelegate)GenerateWin32Delegate("ReturnLicense", typeof(_ReturnLicenseDelegate));
            _ReturnVersion = (_ReturnVersionDelegate)GenerateWin32Delegate("ReturnVersion", typeof(_ReturnVersionDelegate));
            _SubtractUses = (_SubtractUsesDelegate)GenerateWin32Delegate("SubtractUses", typeof(_SubtractUsesDelegate));
            _ViewExpirationDate = (_ViewExpirationDateDelegate)GenerateWin32Delegate("ViewExpirationDate", typeof(_ViewExpirationDateDelegate));
            _ViewUses = (_ViewUsesDelegate)GenerateWin32Delegate("ViewUses", typeof(_ViewUsesDelegate));

            //NFC determines activation and certificate availability during initialization
            if (!(this is INetworkFileCheck))
            {
                // The is test checks the runtime type of the object being built, so a derived
                // class that implements INetworkFileCheck takes the else branch even while this
                // base constructor is running.
                _GetActivationMethod = (_GetActivationMethodDelegate)GenerateWin32Delegate("GetActivationMethod", typeof(_GetActivationMethodDelegate));
                _UsesLicenseCertificate = (_UsesLicenseCertificateDelegate)GenerateWin32Delegate("UsesLicenseCertificate", typeof(_UsesLicenseCertificateDelegate));
            }
            else
            {
                // With these left null, GetActivationMethod returns -1 and UsesLicenseCertificate
                // returns false without calling into the library.
                _GetActivationMethod = null;
                _UsesLicenseCertificate = null;
            }

            // This constructor does not bind _GetServiceVersion, so on objects built through it
            // GetServiceVersion returns 0.
            _ExportLicense = (_ExportLicenseDelegate)GenerateWin32Delegate("ExportLicense", typeof(_ExportLicenseDelegate));
        }

        /// <summary>
        /// Network variant: it can record a server name in the registry, then loads the file only
        /// as a native DLL, never through reflection.
        /// </summary>
        protected AbstractFileCheck(string fileCheckDll, string netBiosServerName)
        {
            if (string.IsNullOrEmpty(fileCheckDll))
            {
                throw new ArgumentException("No filechck.dll specified");
            }

            _netBiosServerName = netBiosServerName;
            // A null or empty server name leaves the registry untouched.
            if (!string.IsNullOrEmpty(_netBiosServerName))
            {
                // The key is opened for writing, which under HKEY_LOCAL_MACHINE normally needs
                // administrative rights; without them the registry calls throw and construction
                // fails.
                var service = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\NalServ", true);
                Microsoft.Win32.RegistryKey parameters = null;

                // When the service key is absent, both it and its Parameters subkey are created.
                if (service == null)
                {
                    service = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\NalServ");
                    parameters = service.CreateSubKey("Parameters");
                }
                else
                {
                    parameters = service.OpenSubKey("Parameters", true);
                    if (parameters == null)
                    {
                        parameters = service.CreateSubKey("Parameters");
                    }
                }

                // The value is overwritten on every such construction and is written before the
                // DLL is loaded, so it stays in the registry even if loading fails below.
                parameters.SetValue("ServerName", netBiosServerName, Microsoft.Win32.RegistryValueKind.String);
            }

            Location = fileCheckDll;
            Library = LoadLibrary(fileCheckDll);

            if (Library == IntPtr.Zero)
            {
                throw new ArgumentException("Invalid filechck.dll");
            }

            _CheckLicense = (_CheckLicenseDelegate)GenerateWin32Delegate("CheckLicense", typeof(_CheckLicenseDelegate));
            _ValidateDLL = (_ValidateDLLDelegate)GenerateWin32Delegate("ValidateDLL", typeof(_ValidateDLLDelegate));
            _AuditLicense = (_AuditLicenseDelegate)GenerateWin32Delegate("AuditLicense", typeof(_AuditLicenseDelegate));
            _CheckFlags = (_CheckFlagsDelegate)GenerateWin32Delegate("CheckFlags", typeof(_CheckFlagsDelegate));
            _DisplayInstallationID = (_DisplayInstallationIDDelegate)GenerateWin32Delegate("DisplayInstallationID", typeof(_DisplayInstallationIDDelegate));
            _DisplayVersion = (_DisplayVersionDelegate)GenerateWin32Delegate("DisplayVersion", typeof(_DisplayVersionDelegate));
            _GetComputerID = (_GetComputerIDDelegate)GenerateWin32Delegate("GetComputerID", typeof(_GetComputerIDDelegate));
            _GetGeneralPurpose = (_GetGeneralPurposeDelegate)GenerateWin32Delegate("GetGeneralPurpose", typeof(_GetGeneralPurposeDelegate));
            _InternetActivate = (_InternetActivateDelegate)GenerateWin32Delegate("InternetActivate", typeof(_InternetActivateDelegate));
            _InstallLicense = (_InstallLicenseDelegate)GenerateWin32Delegate("InstallLicense", typeof(_InstallLicenseDelegate));
            _PutGeneralPurpose = (_PutGeneralPurposeDelegate)GenerateWin32Delegate("PutGeneralPurpose", typeof(_PutGeneralPurposeDelegate));
            _RemoveLicense = (_RemoveLicenseDelegate)GenerateWin32Delegate("RemoveLicense", typeof(_RemoveLicenseDelegate));
            _ReturnLicense = (_ReturnLicenseDelegate)GenerateWin32Delegate("ReturnLicense", typeof(_ReturnLicenseDelegate));
            _ReturnVersion = (_ReturnVersionDelegate)GenerateWin32Delegate("ReturnVersion", typeof(_ReturnVersionDelegate));
            _SubtractUses = (_SubtractUsesDelegate)GenerateWin32Delegate("SubtractUses", typeof(_SubtractUsesDelegate));
            _ViewExpirationDate = (_ViewExpirationDateDelegate)GenerateWin32Delegate("ViewExpirationDate", typeof(_ViewExpirationDateDelegate));
            _ViewUses = (_ViewUsesDelegate)GenerateWin32Delegate("ViewUses", typeof(_ViewUsesDelegate));

            //NFC determines activation and certificate availability during initialization
            if (!(this is INetworkFileCheck))
            {
                _GetActivationMethod = (_GetActivationMethodDelegate)GenerateWin32Delegate("GetActivationMethod", typeof(_GetActivationMethodDelegate));
                _UsesLicenseCertificate = (_UsesLicenseCertificateDelegate)GenerateWin32Delegate("UsesLicenseCertificate", typeof(_UsesLicenseCertificateDelegate));
            }
            else
            {
                _GetActivationMethod = null;
                _UsesLicenseCertificate = null;
            }

            _ExportLicense = (_ExportLicenseDelegate)GenerateWin32Delegate("ExportLicense", typeof(_ExportLicenseDelegate));
            // Only this constructor binds the service-version function; its export name differs
            // from the delegate name, and a library without it fails construction.
            _GetServiceVersion = (_GetServiceVersionDelegate)GenerateWin32Delegate("ReturnServiceVersion", typeof(_GetServiceVersionDelegate));
        }


        /// <summary>
        /// Gets a value indicating whether the path to the filechk.dll.
        /// </summary>
        public string Location { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the handle to the library once loaded. 
        /// </summary>
        internal IntPtr Library { get; private set; }

        /// <summary>
        /// Checks if certificate validation is enabled and validates the file check dll if it is.
        /// </summary>
        /// <returns><c>True</c> if certificate validation is enabled. Embedded certificate in the provided dll
        /// was validated against the defined chain Otherwise false.</returns>
        public bool ValidateCertificate()
        {
            // The checks run in a fixed order and the first failure returns false: the embedded
            // signature, the signer certificate's chain, the chain of each of the two resource
            // certificates, and then a match between the signer and one of them.
            if (!_validateCertificate)
            {
                return true;
            }

            //VerifyEmbeddedSignature needs the full path so we use the location to filecheck library as passed in
            //on construction.
            if (!WinTrust.VerifyEmbeddedSignature(Location))
            {
                return false;
            }

            //Extract the certificate embedded in FileCheck dll
            var licenseKeyCertificate = new X509Certificate2(Location);

            //Validate that the extracted certificate is from a trusted provider
            if (!ValidateCertificateChain(licenseKeyCertificate))
            {
                return false;
            }

            //--------------Validate Garletor.Core.FileCheck.Security.Resources.ValidationCert certificate
            //Convert the embedded GARLETORValidationCertificate.cer byte data to X509Certificate2
            //Content is stored in resource
            var vCert = new X509Certificate2(Resources.ValidationCert);

            //Since we are not verifying .cer files with valid CAs on test machine, we will need to validate the certificate
            if (!ValidateCertificateChain(vCert))
            {
                return false;
            }

            //--------------Validate Garletor.Core.FileCheck.Security.Resources.ValidationCert2011_2014 certificate
            //Convert the additional embedded GARLETORValidationCertificate.cer byte data to X509Certificate2
            //Content is stored in resource
            var vCert2011_2014 = new X509Certificate2(Resources.ValidationCert2011_2014);

            //Since we are not verifying .cer files with valid CAs on test machine, we will need to validate the certificate
            if (!ValidateCertificateChain(vCert2011_2014))
            {
                return false;
            }
            // X509Certificate.Equals compares issuer and serial number, so the library passes if
            // its signer matches either resource certificate.
            return vCert.Equals(licenseKeyCertificate) || vCert2011_2014.Equals(licenseKeyCertificate);
        }

        /// <summary>
        /// Builds a chain for the certificate with revocation checking off and looks only at the
        /// first chain element, which is the certificate itself. It accepts that element when it
        /// reports no status at all, or exactly one status that is NotTimeValid, so an expired but
        /// otherwise valid certificate still passes; any other status, or NotTimeValid combined
        /// with another status, fails.
        /// </summary>
        internal bool ValidateCertificateChain(X509Certificate2 cert)
        {
            //Because we are not verifying .cer files with valid CAs on test machine, that's why we will need to validate certificates

            var chain = new X509Chain
            {
                ChainPolicy =
                {
                    RevocationMode = X509RevocationMode.NoCheck
                }
            };

            // The Boolean result of Build is not used; the decision rests on the status flags
            // recorded on the chain elements.
            chain.Build(cert);

            //Accept the certificate if it has no status errors or only an expired validity period
            return chain.ChainElements[0].ChainElementStatus.Length == 0
                || (chain.ChainElements[0].ChainElementStatus.Length == 1 &&
                    chain.ChainElements[0].ChainElementStatus[0].Status == X509ChainStatusFlags.NotTimeValid);
        }

        /// <summary>
        /// Returns a delegate of the given type for the named function: a reflection-bound delegate
        /// on the created instance when an assembly was loaded, otherwise a marshaled wrapper
        /// around the native export's address. The caller casts the result to the matching delegate
        /// type.
        /// </summary>
        internal Delegate GenerateWin32Delegate(string function, Type delegateType)
        {
            if (fileCheckAssembly != null)
            {
                // Public and non-public instance methods are both searched; if none has this name,
                // GetMethod returns null and CreateDelegate throws, ending construction.
                MethodInfo memberInfo = fileCheckType.GetMethod(function, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                return Delegate.CreateDelegate(delegateType, instance, memberInfo);
            }

            // A zero address means the DLL does not export this name, which is reported as an
            // invalid library.
            var functionPointer = GetProcAddress(Library, function);
            if (functionPointer == IntPtr.Zero)
            {
                throw new ArgumentException("Invalid filechck.dll");
            }

            return Marshal.GetDelegateForFunctionPointer(functionPointer, delegateType);
        }

        /// <summary>
        /// Each wrapper applies the shared throttle before calling the bound delegate, so a burst
        /// of calls on any instances is spaced by APICallDelay.
        /// </summary>
        public int CheckLicense(ref Int64 value)
        {
            LicenceAPICall.Delay();
            return _CheckLicense(ref value);
        }

        /// <summary>
        /// Customer and product numbers are passed as local copies, so only value's updates reach
        /// the caller.
        /// </summary>
        public int ValidateDLL(Int64 customerNumber, Int64 productNumber, ref Int64 value)
        {
            LicenceAPICall.Delay();
            return _ValidateDLL(ref customerNumber, ref productNumber, ref value);
        }

        public int AuditLicense(ref Int64 returnValue)
        {
            LicenceAPICall.Delay();
            return _AuditLicense(ref returnValue);
        }

        public int CheckFlags(ref Int64 moduleStatuses)
        {
            LicenceAPICall.Delay();
            return _CheckFlags(ref moduleStatuses);
        }

        /// <summary>
        /// Determines whether the specified module is active.
        /// </summary>
        /// <param name="module">Module number.</param>
        /// <returns><c>True</c> if the module is active; otherwise false.</returns>
        public abstract bool IsModuleActive(int module);

        /// <summary>
        /// The caller sizes installationId; the library writes its text into it.
        /// </summary>
        public int DisplayInstallationID(StringBuilder installationId)
        {
            LicenceAPICall.Delay();
            return _DisplayInstallationID(installationId);
        }

        public int DisplayVersion()
        {
            LicenceAPICall.Delay();
            return _DisplayVersion();
        }

        public int GetComputerID(StringBuilder computerId)
        {
            LicenceAPICall.Delay();
            return _GetComputerID(computerId);
        }

        public int GetGeneralPurpose(ref Int64 value)
        {
            LicenceAPICall.Delay();
            return _GetGeneralPurpose(ref value);
        }

        /// <summary>
        /// The proxy buffer is passed straight through to the library together with the port
        /// number.
        /// </summary>
        public int InternetActivate(string licenseCode, StringBuilder proxyPort, int portNumber)
        {
            LicenceAPICall.Delay();
            return _InternetActivate(licenseCode, proxyPort, portNumber);
        }

        public int InstallLicense(string unlockCode)
        {
            LicenceAPICall.Delay();
            return _InstallLicense(unlockCode);
        }

        /// <summary>
        /// All three arguments are local copies; whatever the library writes back to them is not
        /// returned to the caller.
        /// </summary>
        public int PutGeneralPurpose(Int64 value, Int64 random, Int64 checksum)
        {
            LicenceAPICall.Delay();
            return _PutGeneralPurpose(ref value, ref random, ref checksum);
        }

        public int RemoveLicense(StringBuilder removalCode)
        {
            LicenceAPICall.Delay();
            return _RemoveLicense(removalCode);
        }

        public int ReturnLicense(string licenseCode, StringBuilder proxyPort, Int64 portNumber)
        {
            LicenceAPICall.Delay();
            return _ReturnLicense(licenseCode, proxyPort, portNumber);
        }

        public int ReturnVersion()
        {
            LicenceAPICall.Delay();
            return _ReturnVersion();
        }

        /// <summary>
        /// Both counts are passed as local copies, and the caller sees only the status code.
        /// </summary>
        public int SubtractUses(Int64 uses, Int64 usesNum)
        {
            LicenceAPICall.Delay();
            return _SubtractUses(ref uses, ref usesNum);
        }
        
        /// <summary>
        /// All three parts of the date come back through the ref arguments.
        /// </summary>
        public int ViewExpirationDate(ref Int64 month, ref Int64 day, ref Int64 year)
        {
            LicenceAPICall.Delay();
            return _ViewExpirationDate(ref month, ref day, ref year);
        }

        public int ViewUses(Int64 uses)
        {
            LicenceAPICall.Delay();
            return _ViewUses(ref uses);
        }

        /// <summary>
        /// Returns -1 when the function was not bound, which happens for INetworkFileCheck types.
        /// </summary>
        public int GetActivationMethod()
        {
            LicenceAPICall.Delay();
            int result = -1;
            if (_GetActivationMethod != null)
            {
                result = _GetActivationMethod();
            }
            return result;
        }

        /// <summary>
        /// Returns false when the function was not bound, which happens for INetworkFileCheck
        /// types.
        /// </summary>
        public bool UsesLicenseCertificate()
        {
            LicenceAPICall.Delay();
            bool result = false;
            if (_UsesLicenseCertificate != null)
            {
                result = _UsesLicenseCertificate();
            }
            return result;
        }

        public int ExportLicense(string licenseNumber, StringBuilder certificate)
        {
            LicenceAPICall.Delay();
            return _ExportLicense(licenseNumber, certificate);
        }

        /// <summary>
        /// Returns 0 when the function was not bound, which is the case for objects built through
        /// the constructors that take a certificate flag.
        /// </summary>
        public int GetServiceVersion()
        {
            LicenceAPICall.Delay();
            int result = 0;
            if (_GetServiceVersion != null)
            {
                result = _GetServiceVersion();
            }
            return result;
        }

        /// <summary>
        /// Frees the native handle once and zeroes it, so a repeated Dispose does nothing. When the
        /// managed load succeeded, Library stays zero and nothing is released here.
        /// </summary>
        public virtual void Dispose()
        {
            if (Library != IntPtr.Zero)
            {
                FreeLibrary(Library);
                Library = IntPtr.Zero;
            }
        }
    }
}
