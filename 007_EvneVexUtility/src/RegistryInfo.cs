using System;
using Microsoft.Win32;

namespace EvneVex.Utility
{
	/// <summary>
	/// Access to HeatWave information stored in the registry rather than
	/// Environment Variables since HeatWave is 32 bits and we sometimes need
	/// to run as a 64-bit process.
	/// </summary>
	public static class RegistryInfo
	{
		/// <summary>
		/// Return the Company Name value from the registry.
		/// </summary>
		public static string CompanyName
		{
			get
			{
				string companyName = string.Empty;

				// Returns an empty string when the key is missing; a missing value also falls back
				// to the empty default.
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
				{
					if (key != null)
					{
						// The cast throws InvalidCastException if the value is stored with a
						// non-string registry type.
						companyName = (string)key.GetValue("RegisteredOrganization", "");
					}
				}

				return companyName;
			}
		}

		/// <summary>
		/// Return the processor architecture on this system.
		/// </summary>
		public static string ProcessorArchitecture
		{
			get
			{
				string processorArchitecture = string.Empty;

				// The machine-wide environment key is read directly, so the result does not depend
				// on the bitness of this process.
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Control\Session Manager\Environment"))
				{
					if (key != null)
					{
						// Unlike CompanyName, no default is given here, so a missing value yields
						// null.
						processorArchitecture = (string)key.GetValue("PROCESSOR_ARCHITECTURE");
					}
				}

				return processorArchitecture;
			}
		}

		/// <summary>
		/// Returns true if this machine is a 64-bit Windows.
		/// </summary>
		public static bool Is64BitWindows
		{
			get
			{
				// Throws NullReferenceException when the value is missing, because
				// ProcessorArchitecture then returns null.
				return RegistryInfo.ProcessorArchitecture.Contains("64");
			}
		}

		/// <summary>
		/// Return true if the specified HeatWave registry value is nonzero.
		/// </summary>
		/// <param name="option">The HeatWave registry value to check.</param>
		/// <returns>True if the value of the HeatWave registry setting is nonzero.</returns>
		public static bool IsOptionEnabled(string option)
		{
			// A missing key or value reads as 0, which counts as disabled.
			return RegistryInfo.GetLocalMachineHeatWaveRegistryIntegerValue(option) != 0;
		}

		/// <summary>
		/// Open the HeatWave registry key.
		/// </summary>
		/// <returns>An open registry key.</returns>
		private static RegistryKey OpenLocalMachineHeatWaveKey()
		{
			// Returns null when the key does not exist; callers must check before using it.
			return Registry.LocalMachine.OpenSubKey(@"SOFTWARE\EvneVex\HeatWave\1.0");
		}

		internal static string GetLocalMachineHeatWaveRegistryStringValue(String name)
		{
			string value = String.Empty;

			using (RegistryKey key = OpenLocalMachineHeatWaveKey())
			{
				if (null != key)
				{
					// A missing key or value yields an empty string; a non-string value throws on
					// the cast.
					value = (string)key.GetValue(name, String.Empty);
				}
			}

			return value;
		}

		internal static int GetLocalMachineHeatWaveRegistryIntegerValue(String name)
		{
			int value = 0;

			using (RegistryKey key = OpenLocalMachineHeatWaveKey())
			{
				if (null != key)
				{
					// The cast expects a DWORD; a string value makes the unboxing throw
					// InvalidCastException.
					value = (int)key.GetValue(name, 0);
				}
			}

			return value;
		}
	}
}
