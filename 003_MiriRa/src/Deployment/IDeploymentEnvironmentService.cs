#region

using System.Collections.Generic;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.Project;

#endregion

namespace MiriRa.Deployment
{
    /// <summary>
    ///     A service interface for interacting with deployment environments.
    /// </summary>
    public interface IDeploymentEnvironmentService
    {
        /// <summary>
        /// Ensures that the default runtime client environment has been configured.
        /// </summary>
        void EnsureDefaultEnvironmentConfigured();

        /// <summary>
        ///     Refreshes the default environment view element web configuration.
        /// </summary>
        void RefreshDefaultEnvironmentViewElementWebConfig(IOperatingContext projectContext,
            IProjectDefinition projectDefinition);

        /// <summary>
        ///     Refreshes all environment view element web configurations.
        /// </summary>
        void RefreshAllEnvironmentViewElementWebConfig(IOperatingContext projectContext,
            IProjectDefinition projectDefinition);

        /// <summary>
        ///     Refreshes the view element web configuration for an environment.
        /// </summary>
        void RefreshEnvironmentViewElementWebConfig(DeploymentEnvironment environment,
            IOperatingContext projectContext,
            IProjectDefinition projectDefinition);

        /// <summary>
        /// Returns the environment with the given identifier.
        /// </summary>
        DeploymentEnvironment FindById(Identifier identifier);

        /// <summary>
        ///     Gets a flag indicating whether an environment is the default.
        /// </summary>
        bool IsDefaultEnvironment(DeploymentEnvironment deploymentEnvironment);

        /// <summary>
        /// Returns every configured deployment environment.
        /// </summary>
        IEnumerable<DeploymentEnvironment> RetrieveAllEnvironments();

        /// <summary>
        /// Returns the project's default environment.
        /// </summary>
        DeploymentEnvironment RetrieveDefaultEnvironment();

        /// <summary>
        ///     Retrieves the default view URL for the given environment which may be null, a default environment, a model view
        ///     development environment or a deployment environment. Null is equivalent to the default environment.
        /// </summary>
        string RetrieveDefaultViewUrl(DeploymentEnvironment currentEnvionment, IOperatingContext operatingContext);

        /// <summary>
        ///     Retrieves the port number that an environment has been deployed to if it is running.
        /// </summary>
        int? RetrieveDeployedPortNumber(DeploymentEnvironment currentEnvironment);

        /// <summary>
        ///     Retrieves the website URL for an environment.
        /// </summary>
        string RetrieveWebsiteUrl(DeploymentEnvironment currentEnvironment);

        /// <summary>
        ///     Sets the default environment for the current project.
        /// </summary>
        void SetDefaultEnvironment(DeploymentEnvironment defaultDeploymentEnvironment);

        /// <summary>
        ///     Attempts to delete an environment.
        /// </summary>
        bool TryDeleteEnvironment(DeploymentEnvironment currentEnvironment, IProjectDefinition projectDefinition);

        /// <summary>
        /// Returns false when the environment could not be saved, matching TryDeleteEnvironment.
        /// </summary>
        bool TrySaveEnvironment(DeploymentEnvironment updatedEnvironment, IProjectDefinition projectDefinition);
    }
}
