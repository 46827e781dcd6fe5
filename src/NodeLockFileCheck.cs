using System;
using System.Text;

namespace Garletor.Core.FileCheck
{
    /// <summary>
    /// Implements the node lock api
    /// </summary>
    public class NodeLockFileCheck : AbstractFileCheck, INodeLockFileCheck
    {
        /// <summary>
        /// Both delegates are bound by export name in the constructor, after the base constructor
        /// has run.
        /// </summary>
        internal _GetHostNameDelegate _GetHostName;
        internal _WaitForFinishDelegate _WaitForFinish;
        /// <summary>
        /// Create a NodeLockFileCheck instance
        /// </summary>
        /// <param name="fileCheckDll">The file name of the dll</param>
        public NodeLockFileCheck(string fileCheckDll)
            : this(fileCheckDll, true)
        {
        }

        /// <summary>
        /// Create a NodeLockFileCheck instance
        /// </summary>
        /// <param name="fileCheckDll">The file name of the dll</param>
        /// <param name="validateCertificate">Validate the certificate and disallow expired certificates</param>
        public NodeLockFileCheck(string fileCheckDll, bool validateCertificate)
            : base(fileCheckDll, validateCertificate)
        {
            _GetHostName =
                (_GetHostNameDelegate)GenerateWin32Delegate("GetHostName", typeof(_GetHostNameDelegate));
            _WaitForFinish =
                (_WaitForFinishDelegate)GenerateWin32Delegate("WaitForFinish", typeof(_WaitForFinishDelegate));
        }


        /// <summary>
        /// Waits for the licensing component to finish and releases it
        /// </summary>
        public override void Dispose()
        {
            // The wait runs only while Library is non-zero, and always before base.Dispose.
            if (Library != IntPtr.Zero)
            {
                WaitForFinish();
            }
            base.Dispose();
        }

        /// <summary>
        /// Get the host name
        /// </summary>
        /// <param name="parmHostName"></param>
        /// <remarks><para> Return the name of the host, which made the last successful borrow request.</para>
        /// <p>Call this function when GetHostName returns 2211(User currently working) to find out
        /// which user has borrowed the license.</p></remarks>
        /// <returns>
        /// 		<p>  0 = SUCCESS   </p>
        /// 			<p> 1 = FAILURE</p>
        /// 			<p> -2  = FCERR_INITFAILED</p>
        /// 		</returns>
        public int GetHostName(StringBuilder parmHostName)
        {
            return _GetHostName(parmHostName);
        }

        internal void WaitForFinish()
        {
            _WaitForFinish();
        }

        /// <summary>
        /// The result for each module is cached for the life of this object, so a licence change
        /// after the first query is not seen here. Errors throw before the Add, so they are never
        /// cached.
        /// </summary>
        private readonly SafeDictionary<int, bool> moduleCache = new SafeDictionary<int, bool>();

        /// <inheritdoc />
        public override bool IsModuleActive(int module)
        {
            bool retVal;
            if (!moduleCache.TryGetValue(module, out retVal))
            {
                var moduleVal = (long)module;
                var returnVal = CheckFlags(ref moduleVal);
                if (returnVal < 0)
                {
                    throw new FileCheckException(returnVal);
                }
                // Any non-negative, nonzero result counts as active.
                retVal = !(returnVal == 0);
                moduleCache.Add(module, retVal);
            }
            return retVal;
        }

        internal delegate int _GetHostNameDelegate(StringBuilder parmHostName);
        internal delegate int _WaitForFinishDelegate();
    }
}
