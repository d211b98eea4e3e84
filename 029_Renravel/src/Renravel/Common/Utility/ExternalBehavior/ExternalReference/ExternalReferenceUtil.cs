/*
 * Inspects an assembly file inside a separate, short-lived application domain. The domain uses
 * shadow copying, takes the file's ".config" as its configuration and does no application-base
 * probing. ExternalReferenceProxy is created inside it from the executing assembly and does the
 * inspection there. The domain is unloaded in finally, even when the inspection throws.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Policy;

namespace Renravel.Common.Utility.ExternalBehavior.ExternalReference
{
	[Serializable]
	public static class ExternalReferenceUtil
	{
		public static ExternalReferenceDetailInformation GetExternalReferenceDetailInformation(string referencePath, IList<string> dependencies)
		{
			AppDomain domain = CreateAppDomain(referencePath);
			ExternalReferenceProxy proxy = CreateProxyInstance(domain);

			try
			{
				// The result is serializable, so it is copied back to the caller before the domain
				// is unloaded.
				return proxy.GetExternalReferenceInformation(referencePath, dependencies);
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		private static AppDomain CreateAppDomain(string path)
		{
			// Shadow copying loads copies of the files, so the originals are not locked while the
			// domain is alive.
			var setup = new AppDomainSetup
			{
				ShadowCopyFiles = "true",
				DisallowApplicationBaseProbing = true,
				ConfigurationFile = path + ".config"
			};

			return AppDomain.CreateDomain("ExternalReferenceAppDomain", null, setup);
		}

		private static ExternalReferenceProxy CreateProxyInstance(AppDomain domain)
		{
			Type type = typeof(ExternalReferenceProxy);
			return (ExternalReferenceProxy)domain.CreateInstanceFromAndUnwrap(Assembly.GetExecutingAssembly().Location, type.FullName);
		}
	}
}
