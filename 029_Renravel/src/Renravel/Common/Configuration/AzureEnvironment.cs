using Renravel.Common.Identifiers;
using System.ComponentModel;

namespace Renravel.Common.Configuration
{
	/// <summary>
	/// Deployment settings for a Microsoft Azure target, extending the common deployment
	/// environment.
	/// </summary>
	public class AzureEnvironment : DeploymentEnvironment
	{
		/// <summary>
		/// Gets or sets the Type of Deployment.
		/// </summary>
		/// <value>
		/// Whether we are to deploy to on premise premise or Microsoft Azure.
		/// </value>
		[DefaultValue ( DeploymentType.MicrosoftAzure )]
		public override DeploymentType DeploymentType { get; set; }

		/// <summary>
		/// Gets or sets the type of Database authentication. I.E whether SQL or Windows
		/// </summary>
		/// <value> The type of the database authentication.
		/// </value>
		public override DatabaseAuthenticationType DatabaseAuthenticationType { get; set; }

		/// <summary>
		/// File path to the Azure Publish settings
		/// </summary>
		public string AzurePublishSettingsFile { get; set; }

		/// <summary>
		/// Gets the name of the azure application.
		/// </summary>
		/// <value>
		/// The name of the application.
		/// </value>
		public string AzureApplicationName
		{
			get
			{
				// A null website yields an empty name, so callers never receive null.
				if ( AzureWebSite == null )
				{
					return string.Empty;
				}
				// Takes the first label of the host name, for example "myapp.azurewebsites.net"
				// gives "myapp". Text without a dot is returned unchanged. The match is ordinal,
				// so culture settings cannot change the result.
				int dotIndex = AzureWebSite.IndexOf( "." );
				if ( dotIndex < 0 )
				{
					return AzureWebSite;
				}
				return AzureWebSite.Substring( 0, dotIndex );
			}
		}

		/// <summary>
		/// URL of the published target website in Microsoft Azure.
		/// </summary>
		/// <value>
		/// The url of the published website.
		/// </value>
		public string AzureWebSite { get; set; }

		/// <summary>
		/// String containing the full contents of the Azure Publish settings file.
		/// </summary>
		public string AzurePublishSettingsFileContent { get; set; }

		/// <summary>
		/// Gets or sets the azure remote password.
		/// </summary>
		/// <value> The azure remote password.
		/// </value>
		public string AzureRemotePassword { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="AzureEnvironment"/> class.
		/// </summary>
		public AzureEnvironment()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AzureEnvironment"/> class with the specified identifier.
		/// </summary>
		/// <param name="identifier">The identifier for this <see cref="AzureEnvironment"/>.</param>
		public AzureEnvironment(Identifier identifier)
			: base(identifier)
		{
		}
	}
}
