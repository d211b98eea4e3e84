/*
 * Collects deployment environments from two stores, the project definition (shared) and user
 * settings (local), and keeps the user's default environment as an identifier in user settings.
 * Lookups merge both stores with project environments first. Save and delete split the
 * environments back by IsShared, write the shared list through ProjectLocationService first, and
 * write the local list only if that succeeded. URL and port lookups choose a path by environment
 * type: local ones ask a local build management service, and Azure ones build the URL from the
 * site name. The refresh methods rebuild each environment's web config parameters and mime maps
 * from the view elements, keep values the user already entered, and save through
 * TrySaveEnvironment.
 */
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.LocalAuthorizationService.Api;
using MiriRa.BoundedContext;
using MiriRa.Configuration;
using MiriRa.Project;
using MiriRa.View;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace MiriRa.Deployment
{
	[SingletonAttribute]
	public class DeploymentEnvironmentService : IDeploymentEnvironmentService
	{
		/// <summary>
		/// Resolves the singleton through ServiceFactory, so callers share one instance instead of
		/// constructing this class.
		/// </summary>
		public static IDeploymentEnvironmentService Current => ServiceFactory.Current.GetSingleton<IDeploymentEnvironmentService>();

		/// <summary>
		///     Retrieves the deployment environment by identifier.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public DeploymentEnvironment FindById(Identifier identifier)
		{
			try
			{
				// Returns null when no environment matches. If a shared and a local environment
				// share an Id, the shared one wins because RetrieveAllEnvironments lists project
				// environments first.
				return RetrieveAllEnvironments().FirstOrDefault(environment => environment.Id.Equals(identifier));
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "retrieving the default environment");
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IEnumerable<DeploymentEnvironment> RetrieveAllEnvironments()
		{
			try
			{
				List<DeploymentEnvironment> allEnvironmentsCollection = new List<DeploymentEnvironment>();

				// No deduplication is done, so an environment present in both stores appears twice
				// in the result.
				allEnvironmentsCollection.AddRange(ProjectDefinition.Current.DeploymentEnvironments);
				allEnvironmentsCollection.AddRange(Settings.Current.UserSettings.RetrieveDeploymentEnvironments());

				return allEnvironmentsCollection;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "retrieving all environments");
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsDefaultEnvironment(DeploymentEnvironment deploymentEnvironment)
		{
			try
			{
				Identifier defaultEnvironment = Settings.Current.UserSettings.RetrieveDefaultDeploymentEnvironmentIdentifier();

				// When no default is stored, this returns false without reading
				// deploymentEnvironment.Id. Otherwise the argument must be non-null.
				return defaultEnvironment != null && defaultEnvironment == deploymentEnvironment.Id;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "retrieving the default environment");
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public DeploymentEnvironment RetrieveDefaultEnvironment()
		{
			try
			{
				Identifier defaultEnvironment = Settings.Current.UserSettings.RetrieveDefaultDeploymentEnvironmentIdentifier();

				// Yields null both when no default identifier is stored and when the stored
				// identifier matches no current environment; EnsureDefaultEnvironmentConfigured
				// relies on that null.
				return RetrieveAllEnvironments().FirstOrDefault(environment => environment.Id == defaultEnvironment);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "retrieving the default environment");
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetDefaultEnvironment(DeploymentEnvironment defaultDeploymentEnvironment)
		{
			try
			{
				UserSettings.Current.SetDefaultDeploymentEnvironment(defaultDeploymentEnvironment);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "setting the default environment");
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string RetrieveWebsiteUrl(DeploymentEnvironment currentEnvironment)
		{
			try
			{
				// Environment types other than Local and MicrosoftAzure return an empty string,
				// while the local lookup can return null, so callers can see an empty string, null
				// or a URL.
				string websiteUrl = string.Empty;

				if (currentEnvironment.DeploymentType == DeploymentType.Local)
				{
					// The `as` cast picks the private overload at compile time; if the object is
					// not really a LocalDeploymentEnvironment, the cast gives null and that
					// overload returns null.
					websiteUrl = RetrieveWebsiteUrl(currentEnvironment as LocalDeploymentEnvironment);
				}
				else if (currentEnvironment.DeploymentType == DeploymentType.MicrosoftAzure)
				{
					websiteUrl = RetrieveWebsiteUrl(currentEnvironment as AzureEnvironment);
				}

				return websiteUrl;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "retrieving environment website URL [{0}]", currentEnvironment);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string RetrieveDefaultViewUrl(DeploymentEnvironment currentEnvironment, IOperatingContext operatingContext)
		{
			try
			{
				IViewDefinition defaultView = ViewDefinitionService.Current.RetrieveDefaultView(operatingContext);
				if (defaultView != null)
				{
					// The null check on the default view comes first, so no website lookup is made
					// when there is no view to link to.
					string websiteUrl = RetrieveWebsiteUrl(currentEnvironment);

					if (StringExtensions.IsNotEmpty(websiteUrl))
					{
						// The Uri(Uri, string) constructor resolves ViewUrl relative to the
						// website URL, so an absolute ViewUrl replaces the base entirely.
						return Convert.ToString(new Uri(new Uri(websiteUrl), defaultView.ViewUrl));
					}
				}

				// Reached when there is no default view or the website URL is null or empty.
				return null;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "retrieving environment default view URL [{0}]", currentEnvironment);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int? RetrieveDeployedPortNumber(DeploymentEnvironment currentEnvironment)
		{
			try
			{
				// Only local environments have a port; every other type gets null.
				if (currentEnvironment is LocalDeploymentEnvironment localEnvironment)
				{
					return RetrieveDeployedPortNumber(localEnvironment);
				}

				return null;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "retrieving deployed port number [{0}]", currentEnvironment);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool TrySaveEnvironment(DeploymentEnvironment updatedEnvironment, IProjectDefinition projectDefinition)
		{
			try
			{
				List<DeploymentEnvironment> local = Settings.Current.UserSettings.RetrieveDeploymentEnvironments().ToList();
				List<DeploymentEnvironment> shared = projectDefinition.DeploymentEnvironments.ToList();

				bool isShared = false;
				bool isLocal = false;

				// Matching uses object.Equals, so what counts as the same environment depends on
				// DeploymentEnvironment's equality. Union also drops entries equal to earlier
				// ones.
				DeploymentEnvironment existingEnvironment
					= local.Union(shared).FirstOrDefault(environment => Equals(environment, updatedEnvironment));

				if (existingEnvironment != null)
				{
					// The stored copy is removed from the list its own IsShared flag puts it in,
					// and the flags record which stores must be rewritten. Example: a stored local
					// environment saved as shared is removed from local and added to shared,
					// setting both flags, so it moves between stores.
					if (existingEnvironment.IsShared)
					{
						isShared = true;
						shared.Remove(existingEnvironment);
					}
					else
					{
						isLocal = true;
						local.Remove(existingEnvironment);
					}
				}

				if (updatedEnvironment.IsShared)
				{
					isShared = true;
					shared.Add(updatedEnvironment);
				}
				else
				{
					isLocal = true;
					local.Add(updatedEnvironment);
				}

				bool succeeded = true;

				if (isShared)
				{
					// The shared store is written first. If that write fails, the local list is
					// not written and false is returned, so a move between stores does not leave
					// the environment only in the local list.
					succeeded = ProjectLocationService.Current.TryUpdateProjectDeploymentEnvironments(projectDefinition, shared);
				}

				if (succeeded && isLocal)
				{
					// If this write throws, the shared update above has already been persisted.
					Settings.Current.UserSettings.UpdateDeploymentEnvironments(local);
				}

				return succeeded;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "saving environment [{0}]", updatedEnvironment);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool TryDeleteEnvironment(DeploymentEnvironment currentEnvironment, IProjectDefinition projectDefinition)
		{
			try
			{
				List<DeploymentEnvironment> local = Settings.Current.UserSettings.RetrieveDeploymentEnvironments().ToList();
				List<DeploymentEnvironment> shared = projectDefinition.DeploymentEnvironments.ToList();

				bool isShared = false;
				bool isLocal = false;

				DeploymentEnvironment existingEnvironment
					= local.Union(shared).FirstOrDefault(environment => Equals(environment, currentEnvironment));

				// When no match is found, both flags stay false, nothing is written and the method
				// returns true.
				if (existingEnvironment != null)
				{
					if (existingEnvironment.IsShared)
					{
						isShared = true;
						shared.Remove(existingEnvironment);
					}
					else
					{
						isLocal = true;
						local.Remove(existingEnvironment);
					}
				}

				bool succeeded = true;

				if (isShared)
				{
					succeeded = ProjectLocationService.Current.TryUpdateProjectDeploymentEnvironments(projectDefinition, shared);
				}

				if (succeeded && isLocal)
				{
					Settings.Current.UserSettings.UpdateDeploymentEnvironments(local);
				}

				return succeeded;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "deleting environment [{0}]", currentEnvironment);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void EnsureDefaultEnvironmentConfigured()
		{
			try
			{
				// A default is picked only when none can be resolved. The first environment comes
				// from the project list if it has any, otherwise from user settings.
				if (RetrieveDefaultEnvironment() == null)
				{
					List<DeploymentEnvironment> allEnvironmentsCollection = RetrieveAllEnvironments().ToList();
					if (allEnvironmentsCollection.IsNotEmpty())
					{
						DeploymentEnvironment firstEnvironment = allEnvironmentsCollection.FirstOrDefault();
						if (firstEnvironment != null)
						{
							SetDefaultEnvironment(firstEnvironment);
						}
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "ensuring default environment exists");
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RefreshDefaultEnvironmentViewElementWebConfig(IOperatingContext projectContext, IProjectDefinition projectDefinition)
		{
			// The default may be null; RefreshEnvironmentViewElementWebConfig then does nothing.
			// Exceptions here are logged inside RetrieveDefaultEnvironment.
			DeploymentEnvironment defaultEnvironment = RetrieveDefaultEnvironment();
			RefreshEnvironmentViewElementWebConfig(defaultEnvironment, projectContext, projectDefinition);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RefreshAllEnvironmentViewElementWebConfig(IOperatingContext projectContext, IProjectDefinition projectDefinition)
		{
			List<DeploymentEnvironment> allEnvironmentsCollection = RetrieveAllEnvironments().ToList();
			if (allEnvironmentsCollection.IsNotEmpty())
			{
				// Each environment is rebuilt and saved on its own, so one save per changed
				// environment.
				foreach (DeploymentEnvironment currentEnv in allEnvironmentsCollection)
				{
					RefreshEnvironmentViewElementWebConfig(currentEnv, projectContext, projectDefinition);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RefreshEnvironmentViewElementWebConfig(DeploymentEnvironment environment, IOperatingContext projectContext, IProjectDefinition projectDefinition)
		{
			try
			{
				if (environment != null)
				{
					bool refreshedEnvironment = false;

					// Mime maps are cleared on the in-memory object before the early return below,
					// so an environment with no provider elements keeps empty maps in memory
					// without being saved.
					environment.ViewElementWebConfigMimeMaps = new List<EnvironmentWebConfigMimeMap>();

					// Each view definition must implement IViewElementContainerDefinition, since
					// the direct cast throws otherwise. The dependencies of all views are
					// flattened, only web-config providers are kept, and duplicates by Id keep the
					// first occurrence.
					IEnumerable<IViewElementDefinition> elements = ViewDefinitionService.Current.RetrieveDefinitions(projectContext).ToList()
						.Select(viewDefinition => ((IViewElementContainerDefinition) viewDefinition).RetrieveViewElementDependencies()).ToList().SelectMany(view => view).ToList()
						.FindAll(element => element.IsWebConfigParameterProvider).DistinctBy(element => element.Id);

					List<EnvironmentWebConfigParameter> viewElementWebConfigParameters = new List<EnvironmentWebConfigParameter>();

					List<IViewElementDefinition> elementsWithWebConfigValues = elements.ToList();

					if (elementsWithWebConfigValues.ToList().Count <= 0)
					{
						return;
					}

					// Read before the parameter list is replaced, so previously entered values can
					// be carried over.
					bool hasExistingWebConfigValues = !environment.ViewElementWebConfigParameters.IsNullOrEmpty();

					foreach (IViewElementDefinition element in elementsWithWebConfigValues)
					{
						foreach (EnvironmentWebConfigParameter wcParam in element.WebConfigParameters)
						{
							string parameterValue = string.Empty;
							if (hasExistingWebConfigValues)
							{
								// An old value is reused only when both parameter name and owning
								// element Id match. Example: a saved value for (A, element X)
								// carries over to X's A, while a new parameter B on X starts
								// empty.
								IEnumerable<EnvironmentWebConfigParameter> existingParameterValues = environment.ViewElementWebConfigParameters
									.Select(existingParam => existingParam).Where(existingParam => existingParam.ParameterName.Equals(wcParam.ParameterName) && existingParam.UsedByViewElementId.Equals(wcParam.UsedByViewElementId));

								if (!existingParameterValues.IsNullOrEmpty())
								{
									parameterValue = existingParameterValues.First().ParameterValue;
								}
							}

							EnvironmentWebConfigParameter wcParameter
								= new EnvironmentWebConfigParameter(wcParam.ParameterName, parameterValue, element.DisplayName, element.Id, wcParam.IsValueRequired);

							viewElementWebConfigParameters.Add(wcParameter);
						}

						if (element.WebConfigMimeMaps.IsNotEmpty())
						{
							environment.ViewElementWebConfigMimeMaps.AddRange(element.WebConfigMimeMaps);
							refreshedEnvironment = true;
						}
					}

					if (viewElementWebConfigParameters.IsNotEmpty())
					{
						// The list is replaced wholesale, so parameters no longer provided by any
						// element are dropped. If nothing was produced, the old parameters stay.
						environment.ViewElementWebConfigParameters = viewElementWebConfigParameters;
						refreshedEnvironment = true;
					}

					if (refreshedEnvironment)
					{
						// Saved only when something was rebuilt; the success flag from
						// TrySaveEnvironment is ignored.
						TrySaveEnvironment(environment, projectDefinition);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "refreshing default environment view element web config");
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string RetrieveWebsiteUrl(LocalDeploymentEnvironment localDeploymentEnvironment)
		{
			string websiteUrl = null;

			if (localDeploymentEnvironment != null)
			{
				// The client is disposed after each call. Failures of the call itself are logged
				// and swallowed, returning null instead of rethrowing, but errors from
				// constructing or disposing the client are not caught here.
				using (LocalAuthorizationServiceClient serviceClient = new LocalAuthorizationServiceClient())
				{
					try
					{
						websiteUrl = serviceClient.LocalBuildManagementService.RetrieveWebsiteUrl(localDeploymentEnvironment.WebServer, localDeploymentEnvironment.WebSite);
					}
					catch (Exception ex)
					{
						ExceptionLogger.LogException(ex, "retrieving website url for environment [{0}]", localDeploymentEnvironment);
					}
				}
			}

			return websiteUrl;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private int? RetrieveDeployedPortNumber(LocalDeploymentEnvironment localDeploymentEnvironment)
		{
			int? portNumber = null;

			if (localDeploymentEnvironment != null)
			{
				using (LocalAuthorizationServiceClient serviceClient = new LocalAuthorizationServiceClient())
				{
					try
					{
						// As with the URL lookup, a failed call is logged and the port stays null.
						portNumber = serviceClient.LocalBuildManagementService.RetrieveWebsitePortNumber(localDeploymentEnvironment.WebServer, localDeploymentEnvironment.WebSite);
					}
					catch (Exception ex)
					{
						ExceptionLogger.LogException(ex, "retrieving website port number for environment [{0}]", localDeploymentEnvironment);
					}
				}
			}

			return portNumber;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string RetrieveWebsiteUrl(AzureEnvironment azureEnvironment)
		{
			if (azureEnvironment == null)
			{
				return null;
			}

			// Prefixes the configured site name with https and checks nothing else; AzureSettings
			// must be non-null.
			return $"https://{azureEnvironment.AzureSettings.AzureWebSite}";
		}
	}
}
