/*
 * Carries the identifier of the entity to move between navigation steps, either read from the
 * navigation query's "EntityId" string or passed in directly.
 */
using System;
using System.Runtime.CompilerServices;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Navigation;
using Prism.Regions;

namespace Renravel.UI.View.NamespaceExplorer
{
	public class MoveEntityNavigationParameters : RenravelNavigationParameters
	{
		public Identifier EntityId { get; private set; }

		public MoveEntityNavigationParameters(NavigationParameters navigationUriQueryParameters)
			: base(navigationUriQueryParameters)
		{
			Guard.NullArgument(navigationUriQueryParameters, nameof(navigationUriQueryParameters));

			var entityIdString = navigationUriQueryParameters.GetValue<string>("EntityId");
			// When the value is absent or empty, EntityId keeps its default; only a non-empty
			// string is parsed.
			if (entityIdString.IsNotEmpty())
			{
				EntityId = Identifier.Parse(entityIdString);
			}
		}

		public MoveEntityNavigationParameters(Identifier entityId)
		{
			EntityId = entityId;
		}
	}
}
