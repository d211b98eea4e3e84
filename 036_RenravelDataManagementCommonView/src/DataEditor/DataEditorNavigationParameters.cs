/*
 * Holds the identifier of the entity a data editor navigates to. It is either given directly or
 * rebuilt from navigation query parameters.
 */
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Navigation;
using Prism.Regions;

namespace Renravel.DataManagement.Common.View.DataEditor;

public class DataEditorNavigationParameters : RenravelNavigationParameters
{
	public Identifier EntityId { get; set; }

	public DataEditorNavigationParameters(Identifier entityId)
	{
		Guard.NullArgument(entityId, "entityId");
		EntityId = entityId;
	}

	public DataEditorNavigationParameters(NavigationParameters navigationUriQueryParameters)
		: base(navigationUriQueryParameters)
	{
		Guard.Null(navigationUriQueryParameters, "Navigation parameters are expected");
		// The id arrives as text. It must be present before Identifier.Parse turns it back into an
		// Identifier.
		string text = navigationUriQueryParameters.GetValue<string>("EntityId");
		Guard.Null(text, "EntityId parameter is expected.");
		EntityId = Identifier.Parse(text);
	}
}
