/*
 * Wraps a native licensing library for managed callers. The constructor binds each exported
 * function by name through the base class's GenerateWin32Delegate and stores it in a typed
 * delegate field. Each forwarding method then calls LicenceAPICall.Delay and passes its arguments
 * to the matching delegate, returning the native integer result unchanged. IsModuleActive reads a
 * 64-bit module flag word once through CheckFlags, caches it under a lock and answers each call by
 * testing one bit of that word.
 */
using System;
using System.Text;

namespace Garletor.Core.FileCheck
{
	/// <summary>
	/// FileCheck class wrapping calls to the unmanaged file checker.
	/// </summary>
	public class NetworkFileCheck : AbstractFileCheck, INetworkFileCheck
	{

		/// <summary>
		/// StringBuilder parameters act as buffers that the native side writes text into, so
		/// callers must give them enough capacity before the call.
		/// </summary>
		internal delegate int _AuthorizeLicenseSeatDelegate(string parmAuthorizationRequestNumber, StringBuilder parmAuthorizationNumber, int parmDays);
		internal delegate int _DisplayRequestNumberDelegate(StringBuilder requestNumber);
		internal delegate int _ExportLicenseSeatDelegate(string parmAuthorizationNumber);
		internal delegate int _GetConcurrentUsersDelegate();
		internal delegate int _GetMaxNumberOfUsersDelegate();
		/// <summary>
		/// A ref long lets the native function write a value back to the caller.
		/// </summary>
		internal delegate int _GetMaxUserStatisticDelegate(ref long parmValue);
		internal delegate int _IsServerLocalDelegate();
		internal delegate int _LogUserOffDelegate(ref long parmRandomNumber, ref long parmChecksum);
		internal delegate int _LogUserOnDelegate(ref long parmRandomNumber, ref long parmChecksum);
		internal delegate int _ReturnLicenseSeatDelegate();
		internal _AuthorizeLicenseSeatDelegate _AuthorizeLicenseSeat;
		internal _ExportLicenseSeatDelegate _ExportLicenseSeat;
		internal _GetConcurrentUsersDelegate _GetConcurrentUsers;
		internal _GetMaxNumberOfUsersDelegate _GetMaxNumberOfUsers;
		internal _GetMaxUserStatisticDelegate _GetMaxUserStatistic;
		internal _IsServerLocalDelegate _IsServerLocal;
		internal _LogUserOnDelegate _LogUserOn;
		internal _LogUserOffDelegate _LogUserOff;
		internal _ReturnLicenseSeatDelegate _ReturnLicenseSeat;
		internal _DisplayRequestNumberDelegate _DisplayRequestNumber;
		/// <summary>
		/// A value of -1 marks the flag word as not yet read; IsModuleActive replaces it after the
		/// first successful CheckFlags call.
		/// </summary>
		private long _moduleStatuses = -1;

		/// <summary>
		/// Serializes the first read of the flag word, so callers that arrive together wait and
		/// then reuse the stored value.
		/// </summary>
		private readonly Object _moduleStatusesObjLock = new Object();


		/// <summary>
		/// Constructor for the NetworkFileCheck class.
		/// </summary>
		/// <param name="fileCheckDll">Filechecker name.</param>
		/// <param name="netBiosServerName">License server name.</param>
		public NetworkFileCheck(String fileCheckDll, String netBiosServerName)
			: base(fileCheckDll, netBiosServerName)
		{
			_moduleStatuses = -1;

			// Each lookup uses the exported function name, and the cast needs the returned
			// delegate to match the requested delegate type.
			_AuthorizeLicenseSeat = (_AuthorizeLicenseSeatDelegate)GenerateWin32Delegate("AuthorizeLicenseSeat", typeof(_AuthorizeLicenseSeatDelegate));
			_ExportLicenseSeat = (_ExportLicenseSeatDelegate)GenerateWin32Delegate("ExportLicenseSeat", typeof(_ExportLicenseSeatDelegate));
			_GetConcurrentUsers = (_GetConcurrentUsersDelegate)GenerateWin32Delegate("GetConcurrentUsers", typeof(_GetConcurrentUsersDelegate));
			_GetMaxNumberOfUsers = (_GetMaxNumberOfUsersDelegate)GenerateWin32Delegate("GetMaxNumberOfUsers", typeof(_GetMaxNumberOfUsersDelegate));
			_GetMaxUserStatistic = (_GetMaxUserStatisticDelegate)GenerateWin32Delegate("GetMaxUserStatistic", typeof(_GetMaxUserStatisticDelegate));
			_IsServerLocal = (_IsServerLocalDelegate)GenerateWin32Delegate("IsServerLocal", typeof(_IsServerLocalDelegate));
			_LogUserOn = (_LogUserOnDelegate)GenerateWin32Delegate("LogUserOn", typeof(_LogUserOnDelegate));
			_LogUserOff = (_LogUserOffDelegate)GenerateWin32Delegate("LogUserOff", typeof(_LogUserOffDelegate));
			_ReturnLicenseSeat = (_ReturnLicenseSeatDelegate)GenerateWin32Delegate("ReturnLicenseSeat", typeof(_ReturnLicenseSeatDelegate));
			_DisplayRequestNumber = (_DisplayRequestNumberDelegate)GenerateWin32Delegate("DisplayRequestNumber", typeof(_DisplayRequestNumberDelegate));
		}

		public int AuthorizeLicenseSeat(String authorizationRequestNumber, StringBuilder authorizationNumber, int days)
		{
			// Every forwarding method runs this shared Delay step before it reaches the native
			// function.
			AbstractFileCheck.LicenceAPICall.Delay();
			return _AuthorizeLicenseSeat(authorizationRequestNumber, authorizationNumber, days);
		}

		public int ExportLicenseSeat(String authorizationNumber)
		{
			AbstractFileCheck.LicenceAPICall.Delay();
			return _ExportLicenseSeat(authorizationNumber);
		}

		public int GetConcurrentUsers()
		{
			AbstractFileCheck.LicenceAPICall.Delay();
			return _GetConcurrentUsers();
		}

		public int GetMaxNumberOfUsers()
		{
			AbstractFileCheck.LicenceAPICall.Delay();
			return _GetMaxNumberOfUsers();
		}

		/// <summary>
		/// Unlike LogUserOn and LogUserOff, this keeps ref on its public signature, so the caller
		/// sees any value the native side writes.
		/// </summary>
		public int GetMaxUserStatistic(ref long value)
		{
			AbstractFileCheck.LicenceAPICall.Delay();
			return _GetMaxUserStatistic(ref value);
		}

		public int IsServerLocal()
		{
			AbstractFileCheck.LicenceAPICall.Delay();
			return _IsServerLocal();
		}

		/// <summary>
		/// The random and checksum values arrive by value and are passed to the native function as
		/// local copies, so anything it writes back is dropped and the caller's variables stay
		/// unchanged.
		/// </summary>
		public int LogUserOn(long random, long checksum)
		{
			AbstractFileCheck.LicenceAPICall.Delay();
			return _LogUserOn(ref random, ref checksum);
		}

		public int LogUserOff(long random, long checksum)
		{
			AbstractFileCheck.LicenceAPICall.Delay();
			return _LogUserOff(ref random, ref checksum);
		}

		public int ReturnLicenseSeat()
		{
			AbstractFileCheck.LicenceAPICall.Delay();
			return _ReturnLicenseSeat();
		}

		public int DisplayRequestNumber(StringBuilder requestNumber)
		{
			AbstractFileCheck.LicenceAPICall.Delay();
			return _DisplayRequestNumber(requestNumber);
		}


		public override bool IsModuleActive(int module)
		{
			// Module numbers map to the 64 bits of one flag word, so only 1 to 64 are accepted.
			if (module < 1 || module > 64)
			{
				throw new ArgumentOutOfRangeException(
				   "Module number for IsModuleActive should be a positive number and smaller or equal than 64.");
			}

			lock (_moduleStatusesObjLock)
			{
				if (_moduleStatuses == -1)
				{
					// CheckFlags gets the module number as input and replaces it with the flag
					// word; only the first caller's number is sent, and later calls reuse the
					// stored word.
					Int64 moduleStatuses = module;
					var result = CheckFlags(ref moduleStatuses);
					// A negative result is an error code, and the stored word stays -1, so the
					// next call tries again.
					if (result < 0)
					{
						// Reset _moduleStatuses
						_moduleStatuses = -1;

						throw new FileCheckException(result);
					}
					_moduleStatuses = moduleStatuses;
				}
			}

			// Implement with flag
			var bitToCheck = 1L << (module - 1);
			// For module 3 the mask is 1L << 2 = 4, and with a flag word of 6, 6 & 4 = 4, so the
			// module is active; module 1 gives mask 1, and 6 & 1 = 0.
			var isActive = bitToCheck == (_moduleStatuses & bitToCheck);

			return isActive;
		}
	}
}
