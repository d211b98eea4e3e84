/*
 * Reads connection strings and appSettings values from a configuration opened once at
 * construction. It uses the given assembly's own .config file when that file exists, and otherwise
 * the running executable's configuration. Values come back as raw strings, converted with
 * Convert.ChangeType, or passed through a caller-supplied parser. Required lookups throw when the
 * key is absent, and optional ones fall back to a default.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;

namespace VelroLor.Framework.Application
{
	public abstract class BaseSettings
	{
		protected Configuration Configuration { get; private set; }

		protected BaseSettings() : this(null)
		{
		}

		protected BaseSettings(Assembly assembly)
		{
			var configFilePath = assembly == null ? null : GetAssemblyConfigFilePath(assembly);
			if (configFilePath != null && File.Exists(configFilePath))
			{
				// Mapping the file lets the assembly's .config be opened as if it were an
				// executable's configuration.
				var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = configFilePath };
				Configuration = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
			}
			else
			{
				Configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
			}
		}

		public string GetConnectionString(string key)
		{
			return Configuration.ConnectionStrings.ConnectionStrings[key].ConnectionString;
		}

		public string GetRequiredValue(string key)
		{
			return GetRequiredValue(key, value => value);
		}

		public T GetRequiredValue<T>(string key) where T : IConvertible
		{
			// Conversion goes through Convert.ChangeType, e.g. a stored "30" read as int gives 30;
			// text that doesn't convert makes ChangeType throw.
			return GetRequiredValue(key, value => (T)Convert.ChangeType(value, typeof(T)));
		}

		public T GetRequiredValue<T>(string key, Func<string, T> parseFunc)
		{
			var element = Configuration.AppSettings.Settings[key];
			// Only a missing key is rejected; a key present with an empty value is still handed to
			// parseFunc.
			if(element == null)
			{
				throw new ConfigurationErrorsException(BuildMissingEntryExceptionMessage(key));
			}
			return parseFunc(element.Value);
		}

		public string GetOptionalValue(string key)
		{
			return GetOptionalValue(key, value => value, null);
		}

		public T GetOptionalValue<T>(string key, T defaultValue = default(T)) where T : IConvertible
		{
			return GetOptionalValue(key, value => (T)Convert.ChangeType(value, typeof(T)), defaultValue);
		}

		public T GetOptionalValue<T>(string key, Func<string, T> parseFunc, T defaultValue = default(T))
		{
			var element = Configuration.AppSettings.Settings[key];
			// The default applies only when the key is absent; an empty value is parsed like any
			// other.
			return element != null ? parseFunc(element.Value) : defaultValue;
		}

		public IEnumerable<string> GetConfugurationKeys()
		{
			return Configuration.AppSettings.Settings.AllKeys;
		}

		private static string GetAssemblyConfigFilePath(Assembly assembly)
		{
			// CodeBase is a URI, so its path part is unescaped (e.g. %20 back to a space) before
			// ".config" is appended to the assembly file name.
			var codeBase = new UriBuilder(assembly.CodeBase);
			return Uri.UnescapeDataString(codeBase.Path) + ".config";
		}

		private static string BuildMissingEntryExceptionMessage(string entryName)
		{
			return $"Required configuration entry is missing {entryName}.";
		}
	}
}
