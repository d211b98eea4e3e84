/*
 * Carries the library identifier for navigation to the compatibility editor. The identifier is
 * either given directly or read from Prism navigation parameters under the "LibraryId" key.
 */
namespace Renravel.UI.View.ViewElementCompatibilityEditor
{
	using System;
	using Renravel.Common.Identifiers;
	using Renravel.Common.Utility;
	using Renravel.Infrastructure.Navigation;
	using Prism.Regions;

	public class ViewElementCompatibilityEditorNavigationParameters : RenravelNavigationParameters
	{
		public Identifier LibraryId { get; private set; }

		public ViewElementCompatibilityEditorNavigationParameters(Identifier libraryId)
		{
			LibraryId = libraryId;
		}

		public ViewElementCompatibilityEditorNavigationParameters(NavigationParameters navigationUriQueryParameters)
			: base(navigationUriQueryParameters)
		{
			Guard.NullArgument(navigationUriQueryParameters, nameof(navigationUriQueryParameters));
			string value = navigationUriQueryParameters.GetValue<string>("LibraryId");
			// An empty value skips Identifier.Parse and leaves LibraryId at its default.
			if (value.IsNotEmpty())
			{
				LibraryId = Identifier.Parse(value);
			}
		}
	}
}
