using Renravel.Common.Identifiers;
using Renravel.Infrastructure.Navigation;

using Prism.Regions;

namespace Renravel.UI.View.DeploymentEnvironments
{
	public class EnvironmentEditorNavigationParameters : RenravelNavigationParameters
	{
		public Identifier EnvironmentId { get; set; }

		public EnvironmentEditorNavigationParameters(NavigationParameters navigationUriQueryParameters)
			: base(navigationUriQueryParameters)
		{
			string environmentIdString = navigationUriQueryParameters.GetValue<string>("EnvironmentId");
			EnvironmentId = Identifier.Parse(environmentIdString);
		}

		/// <summary>
		/// The cast picks the Identifier overload over the NavigationParameters one, so this
		/// constructor always gets a new id.
		/// </summary>
		public EnvironmentEditorNavigationParameters()
			: this((Identifier)null)
		{
		}

		public EnvironmentEditorNavigationParameters(Identifier environmentId)
		{
			// A null id is replaced with a new GUID identifier, so the editor opens a fresh
			// environment.
			EnvironmentId = environmentId ?? GuidIdentifier.NewGuid;
		}
	}
}
