/*
 * Argument checks that throw when a check fails. A failed condition or a null or empty string
 * throws ArgumentException, a null value throws ArgumentNullException, and a missing directory
 * throws DirectoryNotFoundException. When the check passes, the call simply returns.
 */
using System;
using System.IO;

namespace VelroLor.Framework.Application
{
	public static class Guard
	{
		/// <summary>
		/// Throws when the failure condition holds.
		/// </summary>
		public static void Condition(bool failureCondition, string parameterName, string message)
		{
			if (failureCondition) throw new ArgumentException(message, parameterName);
		}

		public static void Null(object value, string parameterName)
		{
			if (value == null) throw new ArgumentNullException(parameterName);
		}

		public static void NullOrEmpty(string value, string parameterName)
		{
			if (string.IsNullOrEmpty(value)) throw new ArgumentException($"Argument '{parameterName}' must not be null or empty.", parameterName);
		}

		public static void DirectoryExists(string path, string parameterName)
		{
			// Directory.Exists is false for a null or invalid path, so such a path also throws
			// DirectoryNotFoundException.
			if (!Directory.Exists(path)) throw new DirectoryNotFoundException($"Directory '{path}' given as '{parameterName}' does not exist.");
		}
	}
}
