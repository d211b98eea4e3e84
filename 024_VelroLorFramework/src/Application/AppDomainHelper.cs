/*
 * Creates a fully trusted child AppDomain with the current domain's application base and loader
 * optimization, then creates MarshalByRefObject types inside it so the caller uses them through
 * cross-domain proxies. CreateAppDomain's result is what CreateProxy takes.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Security.Policy;

namespace VelroLor.Framework.Application
{
	public static class AppDomainHelper
	{
		public static AppDomain CreateAppDomain(bool shadowCopyFiles, string configurationFilePath = null)
		{
			var appDomainSetup = new AppDomainSetup
			                     {
				                     ApplicationBase = AppDomain.CurrentDomain.SetupInformation.ApplicationBase,
				                     LoaderOptimization = AppDomain.CurrentDomain.SetupInformation.LoaderOptimization,
				                     ShadowCopyFiles = shadowCopyFiles.ToString()
			                     };

			if (!string.IsNullOrEmpty(configurationFilePath))
			{
				// The configuration file is set only when a path is given; otherwise the setup's
				// ConfigurationFile stays unset.
				appDomainSetup.DisallowApplicationBaseProbing = false;
				appDomainSetup.ConfigurationFile = configurationFilePath;
			}

			// A new GUID as the friendly name keeps every created domain's name distinct.
			return AppDomain.CreateDomain(Guid.NewGuid().ToString(), null, appDomainSetup,
			                              new PermissionSet(PermissionState.Unrestricted));
		}

		public static T CreateProxy<T>(AppDomain appDomain) where T : MarshalByRefObject
		{
			var type = typeof(T);
			// T is built with its public parameterless constructor inside the target domain, found
			// by assembly and type full name, so its assembly must load from that domain's
			// application base.
			return (T)appDomain.CreateInstanceAndUnwrap(type.Assembly.FullName, type.FullName);
		}
	}
}
