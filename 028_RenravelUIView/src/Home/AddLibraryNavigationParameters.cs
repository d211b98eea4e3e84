/*
 * Carries the parent library identifier for the add-library dialog, given directly or read back
 * from a navigation query.
 */
using System;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Navigation;
using Prism.Regions;

namespace Renravel.UI.View.Home
{
	/// <summary>
	/// Navigation parameters of the add-library dialog: the library a localization library is added to.
	/// </summary>
	public class AddLibraryNavigationParameters : RenravelNavigationParameters
	{
		/// <summary>
		/// Set only by the constructors, and keeps its default when the query holds no value for
		/// it.
		/// </summary>
		public Identifier ParentLibraryId { get; private set; }

		public AddLibraryNavigationParameters(Identifier parentLibraryId)
		{
			ParentLibraryId = parentLibraryId;
		}

		public AddLibraryNavigationParameters(NavigationParameters navigationUriQueryParameters)
			: base(navigationUriQueryParameters)
		{
			Guard.NullArgument(navigationUriQueryParameters, nameof(navigationUriQueryParameters));
			// The query key is the property name through nameof, so renaming the property also
			// renames the key it reads.
			var parentLibraryIdString = navigationUriQueryParameters.GetValue<string>(nameof(ParentLibraryId));
			if (parentLibraryIdString.IsNotEmpty())
				ParentLibraryId = Identifier.Parse(parentLibraryIdString);
		}
	}
}
