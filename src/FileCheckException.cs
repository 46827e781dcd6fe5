using System;

namespace Garletor.Core.FileCheck
{
	/// <summary>
	/// A <c>FileCheckException</c> is a customized exception for the FileChecker.
	/// </summary>
	public sealed class FileCheckException : Exception
	{
		/// <summary>
		/// Constructor for the FileCheckException, used internally.
		/// </summary>
		/// <param name="checkCode"></param>
		public FileCheckException(CheckCode checkCode)
			: base(Resources.GeneralExceptionPrefix + checkCode)
		{
			CheckCode = checkCode;
		}

		/// <summary>
		/// Constructor for the FileCheckException class.
		/// </summary>
		/// <param name="checkCode">Check code for the exception</param>
		/// <param name="message">Exception message.</param>
		public FileCheckException(CheckCode checkCode, String message)
			: base(message + " " + checkCode)
		{
			CheckCode = checkCode;
		}

		/// <summary>
		/// Constructor for the FileCheckException class
		/// </summary>
		/// <param name="checkCode">Check code for the exception</param>
		/// <param name="exception">Instance of the exception.</param>
		public FileCheckException(CheckCode checkCode, Exception exception)
			: base(Resources.GeneralExceptionPrefix + checkCode, exception)
		{
			CheckCode = checkCode;
		}

		/// <summary>
		/// Constructor for the FileCheckException class.
		/// </summary>
		/// <remarks>
		/// Creates the exception based on the error code returned from a
		/// call to the FileChecker.
		/// </remarks>
		/// <param name="errorCode">Error code.</param>
		public FileCheckException(int errorCode)
			: base(CreateInnerErrorText(errorCode))
		{
			// The raw integer survives only in the message text. CheckCode holds UnknownError for
			// any value the enum does not define.
			CheckCode = IntToCheckCode(errorCode);
		}

		/// <summary>
		/// Attribute indicating the check code returned from FileChecker for
		/// the exception.
		/// </summary>
		public CheckCode CheckCode { get; private set; }

		/// <summary>
		/// Method returning the exception message.
		/// </summary>
		/// <returns>Exception message.</returns>
		public override string Message
		{
			// Looks up the resource string named after the enum member, so renaming a CheckCode
			// member needs a matching resource key. If no key is found, GetString returns null and
			// the text starts with the bracketed base message.
			get { return Resources.ResourceManager.GetString(CheckCode.ToString()) + "\n(" + base.Message + ")"; }
		}

		/// <summary>
		/// Method to convert integer to error code enumeration.
		/// </summary>
		/// <param name="copyProtectionResult">Error token.</param>
		/// <returns>Error code.</returns>
		public static CheckCode IntToCheckCode(int copyProtectionResult)
		{
			// Any value the enum does not define maps to UnknownError, so callers never get a cast
			// enum holding an undefined number.
			return !Enum.IsDefined(typeof (CheckCode), copyProtectionResult)
					   ? CheckCode.UnknownError
					   : (CheckCode) copyProtectionResult;
		}

		/// <summary>
		/// Private method used to create the exception message.
		/// </summary>
		/// <param name="errorCode">Error code.</param>
		/// <returns>Exception message.</returns>
		private static String CreateInnerErrorText(int errorCode)
		{
			CheckCode checkCode = IntToCheckCode(errorCode);
			// For an unknown code, the enum name would only say UnknownError, so the raw number
			// alone is kept. For a known code, both the name and the number appear.
			return checkCode != CheckCode.UnknownError
					   ? String.Format("{0}{1} {2}", Resources.GeneralExceptionPrefix, checkCode, errorCode)
					   : String.Format("{0}{1}", Resources.GeneralExceptionPrefix, errorCode);
		}
	}
}
