/*
 * Carries the library identifier for navigating to the namespace explorer, either parsed from
 * navigation parameters or supplied directly.
 */
using System;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Navigation;
using Renravel.Common.Identifiers;
using Prism.Regions;

namespace Renravel.UI.View.NamespaceExplorer
{
   public class NamespaceExplorerNavigationParameters : RenravelNavigationParameters
   {
      public Identifier LibraryId { get; private set; }

      /// <summary>The constructor responsible for parsing URI navigation parameters.</summary>
      public NamespaceExplorerNavigationParameters(NavigationParameters navigationUriQueryParameters) : base(navigationUriQueryParameters)
      {
         Guard.NullArgument(navigationUriQueryParameters, nameof(navigationUriQueryParameters));
         var id = navigationUriQueryParameters.GetValue<string>(nameof(LibraryId));
         // When the LibraryId value is empty, parsing is skipped and LibraryId keeps its default
         // value.
         if (id.IsNotEmpty())
         {
            LibraryId = Identifier.Parse(id);
         }
      }

      /// <summary>The constructor responsible for assembling URI navigation parameters.</summary>
      public NamespaceExplorerNavigationParameters(Identifier libraryId)
      {
         LibraryId = libraryId;
      }
   }

}
