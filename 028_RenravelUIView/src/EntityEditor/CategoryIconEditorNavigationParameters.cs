namespace Renravel.UI.View.EntityEditor
{
   using System;
   using Renravel.Common;
   using Renravel.Common.Identifiers;
   using Renravel.Common.Utility;
   using Renravel.Infrastructure.Navigation;

   using Prism.Regions;


   /// <summary>
   /// Navigation parameters for instantiating a <see cref="CategoryIconEditorView"/>.
   /// </summary>
   public class CategoryIconEditorNavigationParameters : RenravelNavigationParameters
   {
      #region Persisted

      public string FilePath { get; private set; }
      public string CategoryName { get; private set; }
      public Identifier LibraryId { get; private set; }
      public bool IsHover { get; private set; }
      public bool Delete { get; private set; }

      #endregion

      /// <summary>
      /// The constructor.
      /// </summary>
      /// <param name="filePath">The path of the icon file.</param>
      /// <param name="categoryName">The name of the category.</param>
      /// <param name="libraryId">The identifier of the library.</param>
      /// <param name="isHover"><see langword="true"/> for the hover icon.</param>
      /// <param name="delete"><see langword="true"/> to delete the icon.</param>
      public CategoryIconEditorNavigationParameters(string filePath, string categoryName, Identifier libraryId, bool isHover, bool delete)
      {
         FilePath = filePath;
         CategoryName = categoryName;
         LibraryId = libraryId;
         IsHover = isHover;
         Delete = delete;
      }

      /// <summary>
      /// The constructor.
      /// </summary>
      /// <param name="navigationUriQueryParameters">The <see cref="NavigationParameters"/>.</param>
      public CategoryIconEditorNavigationParameters(NavigationParameters navigationUriQueryParameters) :
         base(navigationUriQueryParameters)
      {
         // The base constructor runs before this guard, so a null argument reaches the base first.
         Guard.NullArgument(navigationUriQueryParameters, "navigationUriQueryParameters");

         // Every value arrives as a string and is converted below; a missing key leaves the
         // property at its default.
         var filePath = navigationUriQueryParameters.GetValue<string>("FilePath");
         var categoryName = navigationUriQueryParameters.GetValue<string>("CategoryName");
         var libraryId = navigationUriQueryParameters.GetValue<string>("LibraryId");
         var hover = navigationUriQueryParameters.GetValue<string>("IsHover");
         var delete = navigationUriQueryParameters.GetValue<string>("Delete");

         FilePath = filePath;
         CategoryName = categoryName;

         // An empty or missing library id leaves LibraryId at its default value.
         if (libraryId.IsNotEmpty())
            LibraryId = Identifier.Parse(libraryId);

         // bool.Parse accepts only "True" or "False", in any letter case, with surrounding spaces
         // allowed; any other non-empty text throws a FormatException.
         if (hover.IsNotEmpty())
            IsHover = bool.Parse(hover);

         // A missing Delete value means false, so the icon is kept.
         if (delete.IsNotEmpty())
            Delete = bool.Parse(delete);
      }
   }
}
