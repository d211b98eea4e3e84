using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace System.Security
{
	/// <summary>
	/// Contains extensions for working with SecureString
	/// </summary>
	public static class SecureStringExtensions
	{
		/// <summary>
		/// Converts the SecureString content into an UnSecure string so that it can be used in applications that don't know how to handle SecureString (ie SPPowershell)
		/// </summary>
		/// <param name="secureString">the SecureString data to unsecure</param>
		/// <returns>the unsecured version of the SecureString</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string ConvertToUnsecureString(this SecureString secureString)
		{
			if (secureString == null) { return null; }
			var valuePtr = IntPtr.Zero;
			try
			{
				// The plain-text copy lives in unmanaged memory; the finally block zeroes it
				// before freeing, and if allocation failed the pointer is still zero.
				valuePtr = Marshal.SecureStringToGlobalAllocUnicode(secureString);
				return Marshal.PtrToStringUni(valuePtr);
			}
			finally { Marshal.ZeroFreeGlobalAllocUnicode(valuePtr); }
		}

		/// <summary>
		/// Converts the string into a SecureString form
		/// </summary>
		/// <param name="stringToSecure">the string to make into a secure string</param>
		/// <returns>the secured string</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static SecureString ConvertToSecureString(this string stringToSecure)
		{
			// Empty input gives null rather than an empty SecureString, so callers must handle
			// null.
			if (stringToSecure.IsNullOrEmpty()) { return null; }
			var stringResult = new SecureString();
			foreach (var character in stringToSecure.ToCharArray()) { stringResult.AppendChar(character); }
			return stringResult;
		}
	}
}
