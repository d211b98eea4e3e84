using System;
using System.Runtime.CompilerServices;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Navigation;
using Prism.Regions;

namespace Renravel.UI.View.LocalizationEditor
{
	/// <summary>
	/// Navigation parameters for the localization editor view model.
	/// </summary>
	public class LocalizationEditorNavigationParameters : RenravelNavigationParameters
	{
		public Identifier LibraryId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

		/// <summary>
		/// the default constructor
		/// </summary>
		/// <param name="libraryId">
		/// the identifier of the library containing the localization file.
		/// </param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public LocalizationEditorNavigationParameters(Identifier libraryId)
		{
			LibraryId = libraryId;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public LocalizationEditorNavigationParameters(NavigationParameters navigationUriQueryParameters)
			: base(navigationUriQueryParameters)
		{
			// Runs after the base constructor has already received the same parameters.
			Guard.NullArgument(navigationUriQueryParameters, nameof(navigationUriQueryParameters));
			// A missing or empty "LibraryId" leaves LibraryId at its default instead of failing;
			// Identifier.Parse still throws on a non-empty value it cannot parse.
			var libraryIdString = navigationUriQueryParameters.GetValue<string>("LibraryId");
			if (libraryIdString.IsNotEmpty())
				LibraryId = Identifier.Parse(libraryIdString);
		}
	}
}
