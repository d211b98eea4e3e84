using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Project;
using Renravel.UI.Common.UserControls;

namespace Renravel.UI.View.ProjectEditor
{
  /// <summary>
  /// The <see cref="SelectableLibrary" /> class defines a view adapter for a <see cref="LibraryDco"/> object.
  /// </summary>
  public class SelectableLibrary : ICheckBoxListItem, INotifyPropertyChanged
  {
    /// <inheritdoc/>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Gets the library dco for the object.
    /// </summary>
    public LibraryDco LibraryDco
    {
      get => m_libraryDco;
      private set
      {
        // One assignment refreshes every property read from the data carrier, because those
        // properties have no fields of their own.
        if (Equals(m_libraryDco, value))
          return;

        m_libraryDco = value;
        RaisePropertyChanged(nameof(Id));
        RaisePropertyChanged(nameof(Name));
        RaisePropertyChanged(nameof(Description));
        RaisePropertyChanged(nameof(LocalizationCountry));
        RaisePropertyChanged(nameof(LibraryDco));
      }
    }

    /// <summary>
    /// Gets the available library localizations of the object.
    /// </summary>
    public IEnumerable<SelectableLibrary> AvailableLocalizationLibraries
    {
      get => m_availableLocalizationLibraries;
      private set
      {
        if (Equals(AvailableLocalizationLibraries, value))
          return;

        m_availableLocalizationLibraries = value;
        // The summary properties are computed from this list, so they are notified whenever it is
        // replaced.
        RaisePropertyChanged(nameof(HasSelectedLocalizations));
        RaisePropertyChanged(nameof(SelectedLocalizations));
        RaisePropertyChanged(nameof(HasLocalizations));
        RaisePropertyChanged(nameof(AvailableLocalizationLibraries));
      }
    }

    /// <summary>
    /// Gets a value indicating whether there are selected localizations for the object.
    /// </summary>
    public bool HasSelectedLocalizations => AvailableLocalizationLibraries != null &&
      AvailableLocalizationLibraries.Any(library => library.IsChecked);

    /// <summary>
    /// Gets a string list of selected localization library country codes for the object.
    /// </summary>
    public string SelectedLocalizations => (AvailableLocalizationLibraries ?? Enumerable.Empty<SelectableLibrary>())
      .Where(library => library.IsChecked)
      .Select(library => library.LocalizationCountry)
      .Aggregate(string.Empty, (seed, currentString) => seed + currentString + ", ")
      .TrimEnd(',', ' ');

    /// <summary>
    /// Gets a value indicating whether there are available localizations for the object.
    /// </summary>
    public bool HasLocalizations => AvailableLocalizationLibraries != null && AvailableLocalizationLibraries.Any();

    #region LibraryDco properties

    /// <summary>
    /// Gets the identifier of the object.
    /// </summary>
    public Identifier Id => LibraryDco.Id;

    /// <summary>
    /// Gets the name of the object.
    /// </summary>
    public string Name => LibraryDco.Name;

    /// <summary>
    /// Gets the description of the object.
    /// </summary>
    public string Description => LibraryDco.Description;

    #endregion

    /// <summary>
    /// Gets or sets a value indicating whether the object is checked.
    /// </summary>
    public bool IsChecked
    {
      get => m_isChecked;
      set
      {
        if (m_isChecked == value)
          return;

        // The locked test comes after the equality test, so setting a locked entry to its current
        // value also does nothing. The cascade from a main entry skips locked variants, which can
        // stay checked under an unchecked main entry.
        if (IsLocked)
          return;

        m_isChecked = value;
        RaisePropertyChanged(nameof(IsChecked));

        if (Parent != null)
        {
          // A checked variant forces its main entry on, but unchecking a variant never unchecks
          // the main entry. If the main entry is locked, the variant stays checked while the main
          // entry stays unchecked.
          if (m_isChecked)
            Parent.IsChecked = true;

          // The summary properties live on the main entry, so it must be told to refresh its
          // bindings after any change here, whether the variant was checked or unchecked.
          Parent.RaisePropertyChanged(nameof(SelectedLocalizations));
          Parent.RaisePropertyChanged(nameof(HasSelectedLocalizations));
        }
        else
        {
          // Unchecking a main entry unchecks every variant; checking it leaves variants as they
          // are. Each variant setter runs the child branch, so the parent is re-notified once per
          // variant that changes.
          if (m_isChecked == false && AvailableLocalizationLibraries != null)
            foreach (var library in AvailableLocalizationLibraries)
              library.IsChecked = false;
        }
      }
    }

    /// <summary>
    /// Gets the name of the country given in the object's <see cref="LibraryDco" /> localization country code.
    /// </summary>
    /// <returns>Name of the country given in the object's <see cref="LibraryDco" />.</returns>
    public string LocalizationCountry => LibraryDco.LocalizationCountryCode == null ? null :
      new System.Globalization.RegionInfo(LibraryDco.LocalizationCountryCode).DisplayName;

    /// <summary>
    /// Gets the parent <see cref="SelectableLibrary" />.
    /// </summary>
    public SelectableLibrary Parent
    {
      get => m_parent;
      private set
      {
        if (Equals(m_parent, value))
          return;
        
        m_parent = value;
        RaisePropertyChanged(nameof(Parent));
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the object is selected.
    /// </summary>
    public bool IsSelected
    {
      get => m_isSelected;
      set
      {
        if (m_isSelected == value)
          return;

        m_isSelected = value;
        RaisePropertyChanged(nameof(IsSelected));
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the object is locked, in other words, the object
    /// cannot be checked or unchecked.
    /// </summary>
    public bool IsLocked
    {
      get => m_isLocked;
      set
      {
        if (m_isLocked == value)
          return;

        m_isLocked = value;
        RaisePropertyChanged(nameof(IsLocked));
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SelectableLibrary"/> class.
    /// </summary>
    /// <param name="libraryDco">The library data carrier object.</param>
    /// <param name="availableLocalizationLibraries">The available localization libraries, can be null.</param>
    /// <param name="projectEditorMode">The project editor mode.</param>
    public SelectableLibrary(LibraryDco libraryDco, IEnumerable<SelectableLibrary> availableLocalizationLibraries,
      ProjectEditorMode projectEditorMode)
    {
      LibraryDco = libraryDco;

      // IsChecked is set before the variants are attached, so no cascade runs here. IsLocked is
      // still false at this point, so the initial state always applies. The check reads
      // ProjectDefinition.Current only in Modify mode; in other modes every entry starts
      // unchecked.
      IsChecked = projectEditorMode == ProjectEditorMode.Modify &&
                  ProjectDefinition.Current.Libraries.Any(libraryDefinition => libraryDefinition.Id == libraryDco.Id);

      // The variants are stored without copying. A lazy sequence would be enumerated again by
      // every summary property and could yield new objects with no Parent set.
      AvailableLocalizationLibraries = availableLocalizationLibraries;

      // Variants get their Parent here, after construction, so a variant's own constructor cannot
      // see its main entry yet.
      if (AvailableLocalizationLibraries != null)
        foreach (var availableLocalizationLibrary in AvailableLocalizationLibraries)
          availableLocalizationLibrary.Parent = this;
    }

    /// <inheritdoc />
    public override string ToString() => $"Name: {Name}, LocalizationCountry: {LocalizationCountry}";

    /// <summary>
    /// The property changed event.
    /// </summary>
    /// <param name="propertyName">The name of the property.</param>
    [NotifyPropertyChangedInvocator]
    protected virtual void RaisePropertyChanged(string propertyName) =>
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    #region Backing Fields

    private bool m_isChecked;
    private LibraryDco m_libraryDco;
    private IEnumerable<SelectableLibrary> m_availableLocalizationLibraries;
    private SelectableLibrary m_parent;
    private bool m_isSelected;
    private bool m_isLocked;

    #endregion
  }
}
