using System.ComponentModel;
using System.Runtime.CompilerServices;
using Renravel.Common.Properties;

namespace Renravel.Common.Configuration
{
    /// <summary>
    /// Deployment environment on the local machine, with Windows database authentication and web
    /// server and site names taken from application settings by default.
    /// </summary>
    public class LocalDeploymentEnvironment : DeploymentEnvironment
    {
        /// <summary>
        ///     Gets or sets the deployment type.
        /// </summary>
        /// <value>
        ///     The deployment type.
        /// </value>
        [DefaultValue(DeploymentType.Local)]
        public override DeploymentType DeploymentType { get; set; }

        /// <summary>
        ///     Gets or sets the type of the database authentication.
        /// </summary>
        /// <value>
        ///     The type of the database authentication.
        /// </value>
        public override DatabaseAuthenticationType DatabaseAuthenticationType { get; set; }

        /// <summary>
        ///     Gets or sets the web server.
        /// </summary>
        /// <value>
        ///     The web server.
        /// </value>
        public string WebServer { get; set; }

        /// <summary>
        ///     Gets or sets the web site.
        /// </summary>
        /// <value>
        ///     The web site.
        /// </value>
        public string WebSite { get; set; }

        /// <summary>
        ///     Initializes a new instance of the <see cref="LocalDeploymentEnvironment" /> class.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        public LocalDeploymentEnvironment(Renravel.Common.Identifiers.Identifier identifier) : base(identifier)
        {
            // Both constructors set the same defaults, so a change to one must be repeated in the
            // other to keep them from drifting apart.
            DatabaseAuthenticationType = DatabaseAuthenticationType.Windows;
            DeploymentType = DeploymentType.Local;
            // Server and site come from Settings.Default, so they reflect the settings in force
            // when the instance is created, not when it is later used.
            WebServer = Settings.Default.DefaultWebServer;
            WebSite = Settings.Default.DefaultWebSite;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="LocalDeploymentEnvironment" /> class.
        /// </summary>
        public LocalDeploymentEnvironment()
        {
            // The parameterless path repeats the identifier constructor's defaults, so objects
            // built either way start out alike.
            DatabaseAuthenticationType = DatabaseAuthenticationType.Windows;
            DeploymentType = DeploymentType.Local;
            WebServer = Settings.Default.DefaultWebServer;
            WebSite = Settings.Default.DefaultWebSite;
        }
    }
}
