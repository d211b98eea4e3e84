/*
 * Carries the settings used to open the view element editor, built either in code from a library
 * id or read back from Prism navigation parameters. Code-built instances always get a
 * ViewElementId, a freshly generated GUID identifier when none is supplied, so a new element has
 * an id from the start. The parsing constructor reads every value as text: Name and CategoryName
 * are copied as found, while ids, the namespace extension and the four flags are set only when
 * their text is non-empty, otherwise keeping their defaults of null or false. Flags go through
 * bool.Parse, which accepts "true" or "False" in any case and throws FormatException for other
 * text such as "1" or "yes".
 */
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Navigation;
using Prism.Regions;

namespace Renravel.UI.View.ViewElementEditor
{
  public class ViewElementEditorNavigationParameters : RenravelNavigationParameters
  {
    private Identifier libraryId;
    private string name;
    private string namespaceExtension;
    private bool isBuiltIn;
    private bool isSystemElement;
    private bool isIgnoredOnPreview;
    private bool isAutoReferenced;
    private Identifier basedOnViewElementId;
    private string categoryName;
    private Identifier viewElementId;
    public Identifier LibraryId
    {
      get
      {
        return this.libraryId;
      }
      set
      {
        this.libraryId = value;
      }
    }
    public string Name
    {
      get
      {
        return this.name;
      }
      set
      {
        this.name = value;
      }
    }
    public string NamespaceExtension
    {
      get
      {
        return this.namespaceExtension;
      }
      set
      {
        this.namespaceExtension = value;
      }
    }
    public bool IsBuiltIn
    {
      get
      {
        return this.isBuiltIn;
      }
      set
      {
        this.isBuiltIn = value;
      }
    }
    public bool IsSystemElement
    {
      get
      {
        return this.isSystemElement;
      }
      set
      {
        this.isSystemElement = value;
      }
    }
    public bool IsIgnoredOnPreview
    {
      get
      {
        return this.isIgnoredOnPreview;
      }
      set
      {
        this.isIgnoredOnPreview = value;
      }
    }
    public bool IsAutoReferenced
    {
      get
      {
        return this.isAutoReferenced;
      }
      set
      {
        this.isAutoReferenced = value;
      }
    }
    public Identifier BasedOnViewElementId
    {
      get
      {
        return this.basedOnViewElementId;
      }
      set
      {
        this.basedOnViewElementId = value;
      }
    }
    public string CategoryName
    {
      get
      {
        return this.categoryName;
      }
      set
      {
        this.categoryName = value;
      }
    }
    public Identifier ViewElementId
    {
      get
      {
        return this.viewElementId;
      }
      // Private, so only the constructors decide the element id.
      private set
      {
        this.viewElementId = value;
      }
    }

    /// <summary>
    /// Passes null so the chained constructor generates a new element id.
    /// </summary>
    public ViewElementEditorNavigationParameters(Identifier libraryId)
      : this(libraryId, null)
    {
    }

    public ViewElementEditorNavigationParameters(Identifier libraryId, Identifier viewElementId)
    {
      this.LibraryId = libraryId;
      // A given id is kept; null is replaced by a new GUID identifier.
      this.ViewElementId = viewElementId ?? GuidIdentifier.NewGuid;
    }

    /// <summary>
    /// Unlike the code-built path, a missing ViewElementId text leaves ViewElementId null here
    /// instead of generating one.
    /// </summary>
    public ViewElementEditorNavigationParameters(NavigationParameters navigationUriQueryParameters)
      : base(navigationUriQueryParameters)
    {
      // The base constructor has already received the argument before this guard runs.
      Guard.NullArgument<NavigationParameters>(navigationUriQueryParameters, nameof (navigationUriQueryParameters));
      string nameText = navigationUriQueryParameters.GetValue<string>("Name");
      string categoryNameText = navigationUriQueryParameters.GetValue<string>("CategoryName");
      string libraryIdText = navigationUriQueryParameters.GetValue<string>("LibraryId");
      string viewElementIdText = navigationUriQueryParameters.GetValue<string>("ViewElementId");
      string basedOnViewElementIdText = navigationUriQueryParameters.GetValue<string>("BasedOnViewElementId");
      string namespaceExtensionText = navigationUriQueryParameters.GetValue<string>("NamespaceExtension");
      string isAutoReferencedText = navigationUriQueryParameters.GetValue<string>("IsAutoReferenced");
      string isBuiltInText = navigationUriQueryParameters.GetValue<string>("IsBuiltIn");
      string isIgnoredOnPreviewText = navigationUriQueryParameters.GetValue<string>("IsIgnoredOnPreview");
      string isSystemElementText = navigationUriQueryParameters.GetValue<string>("IsSystemElement");
      this.Name = nameText;
      this.CategoryName = categoryNameText;
      // A non-empty text replaces the LibraryId default, which in this path stays null when the
      // text is empty.
      if (System.StringExtensions.IsNotEmpty(libraryIdText))
        this.LibraryId = Identifier.Parse(libraryIdText);
      if (System.StringExtensions.IsNotEmpty(viewElementIdText))
        this.ViewElementId = Identifier.Parse(viewElementIdText);
      if (System.StringExtensions.IsNotEmpty(basedOnViewElementIdText))
        this.BasedOnViewElementId = Identifier.Parse(basedOnViewElementIdText);
      if (System.StringExtensions.IsNotEmpty(namespaceExtensionText))
        this.NamespaceExtension = namespaceExtensionText;
      if (System.StringExtensions.IsNotEmpty(isAutoReferencedText))
        this.IsAutoReferenced = bool.Parse(isAutoReferencedText);
      if (System.StringExtensions.IsNotEmpty(isBuiltInText))
        this.IsBuiltIn = bool.Parse(isBuiltInText);
      if (System.StringExtensions.IsNotEmpty(isIgnoredOnPreviewText))
        this.IsIgnoredOnPreview = bool.Parse(isIgnoredOnPreviewText);
      // The inverted check returns early; since this is the last flag, an absent IsSystemElement
      // simply leaves it false.
      if (!System.StringExtensions.IsNotEmpty(isSystemElementText))
        return;
      this.IsSystemElement = bool.Parse(isSystemElementText);
    }
  }
}
