/*
 * Collects the input for a new library: either a standalone library named by LibraryName, or, when
 * navigation supplies a parent library id, a localization of that parent keyed by CountryCode.
 * InitializeModel resolves the parent from the navigation parameters and subscribes
 * HandlePropertyChanged, which re-evaluates the OK command whenever a property read by
 * CanExecuteOkCommand changes. CanExecuteOkCommand rejects an empty name, a name already used in
 * the current project, and a country code the parent already has a localization for.
 * PerformCommitChanges builds a LibraryDco for the chosen case and passes it to the project
 * definition service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Project;
using Prism.Regions;

namespace Renravel.UI.View.Home
{
  /// <summary>
  /// Provides a view model that creates a new library, or a localization of a parent library.
  /// </summary>
  public class AddLibraryViewModel : DataEditorViewModel, IAddLibraryViewModel,
    IAcceptsParameters<AddLibraryNavigationParameters>
  {
    #region Fields

    private string _libraryName;
    private string _libraryDescription;

    /// <summary>
    /// Null means a standalone library; any non-null value puts the model in localization mode, as
    /// IsLocalized reports.
    /// </summary>
    private ILibraryDefinition _parentLibrary;

    private string _countryCode;

    #endregion

    #region Constructors

    public AddLibraryViewModel(IAddLibraryView view)
      : base(view)
    {
    }

    #endregion
    /// <summary>
    /// Optional initialization method that applications can invoke on this view-model to fully initialize the model based on a
    /// passed-in navigation context.
    /// </summary>
    /// <param name="navigationContext">A passed-in navigation context.</param>
    public override void InitializeModel(NavigationContext navigationContext)
    {
      base.InitializeModel(navigationContext);

      // A null ParentLibraryId leaves ParentLibrary null, so the dialog creates a standalone
      // library.
      var parameters = new AddLibraryNavigationParameters(navigationContext.Parameters);
      if (parameters.ParentLibraryId != null)
        ParentLibrary = LibraryDefinitionService.Current.FindById(parameters.ParentLibraryId);

      // The subscribe and unsubscribe actions are handed over as a pair, so the handler added here
      // has a matching removal.
      this.AutoCleanupAction(() => PropertyChanged += HandlePropertyChanged, () => PropertyChanged -= HandlePropertyChanged);
    }

    public string LibraryName
    {
      get
      {
        return _libraryName;
      }
      set
      {
        if (string.Equals(_libraryName, value, StringComparison.Ordinal))
          return;

        OnPropertyChanging("LibraryName");

        _libraryName = value;
        OnPropertyChanged("LibraryName");
      }
    }

    public string LibraryDescription
    {
      get
      {
        return _libraryDescription;
      }
      set
      {
        if (string.Equals(_libraryDescription, value, StringComparison.Ordinal))
          return;

        OnPropertyChanging("LibraryDescription");

        _libraryDescription = value;
        OnPropertyChanged("LibraryDescription");
      }
    }

    public bool IsLocalized
    {
      get
      {
        // Derived on every read with no backing field, which is why the ParentLibrary setter
        // raises change notifications for IsLocalized as well.
        return ParentLibrary != null;
      }
    }

    public ILibraryDefinition ParentLibrary
    {
      get
      {
        return _parentLibrary;
      }
      set
      {
        if (Equals(_parentLibrary, value))
          return;

        // Both properties get changing and changed notifications around the single field write,
        // because IsLocalized depends on ParentLibrary.
        OnPropertyChanging("IsLocalized");
        OnPropertyChanging("ParentLibrary");
        _parentLibrary = value;
        OnPropertyChanged("IsLocalized");
        OnPropertyChanged("ParentLibrary");
      }
    }

    public string CountryCode
    {
      get
      {
        return _countryCode;
      }
      set
      {
        if (string.Equals(_countryCode, value, StringComparison.Ordinal))
          return;

        OnPropertyChanging("CountryCode");

        _countryCode = value;
        OnPropertyChanged("CountryCode");
      }
    }

    protected override void PerformCommitChanges()
    {
      using (WaitCursor.StartWait())
      {
        LibraryDco libraryDto;

        // A localization takes its name from the parent, so LibraryName is not used here. It uses
        // the parent's id as ParentLibraryId and the parent's DependentUponLibraryIds as its
        // dependencies.
        if (IsLocalized)
        {
          libraryDto = new LibraryDco(LibraryType.Library, GuidIdentifier.NewGuid, ParentLibrary.Name)
          {
            ParentLibraryId = ParentLibrary.Id,
            LocalizationCountryCode = CountryCode,
            Description = LibraryDescription,
            DependentUponLibraryIds = ParentLibrary.LibraryDco.DependentUponLibraryIds
          };
        }
        else
        {
          // A standalone library depends only on the current project's core library.
          libraryDto = new LibraryDco(LibraryType.Library, GuidIdentifier.NewGuid, LibraryName)
          {
            Description = LibraryDescription,
            DependentUponLibraryIds = new List<Identifier> { ProjectDefinition.Current.CoreLibrary.Id }
          };
        }

        // The wait cursor started above stays active until the using block disposes it, after this
        // call returns.
        ProjectDefinitionService.Current.CreateLibrary(ProjectDefinition.Current, libraryDto);
      }
    }

    protected override bool CanExecuteOkCommand()
    {
      // In the standalone case, if the project already has a library named "Tools", entering
      // "Tools" keeps OK disabled, because names are compared with Equals.
      if (IsLocalized == false)
      {
        if (LibraryName.IsNullOrEmpty())
          return false;

        return ProjectDefinition.Current.Libraries.Any(o => Equals(o.Name, LibraryName)) == false;
      }

      if (ParentLibrary == null || CountryCode.IsNullOrEmpty())
        return false;

      // In the localized case, if the parent already holds a localization under "DE", entering
      // "DE" keeps OK disabled.
      return ParentLibrary.LocalizationLibraries.ContainsKey(CountryCode) == false;
    }

    private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      string propertyName = e.PropertyName;

      // The names checked here are the four properties CanExecuteOkCommand depends on.
      // LibraryDescription is left out because it never affects whether OK is enabled.
      if (propertyName == PropertyUtil.GetNameFor<AddLibraryViewModel>(this, viewModel => viewModel.LibraryName) ||
        propertyName == PropertyUtil.GetNameFor<AddLibraryViewModel>(this, viewModel => viewModel.CountryCode) ||
        propertyName == PropertyUtil.GetNameFor<AddLibraryViewModel>(this, viewModel => viewModel.IsLocalized) ||
        propertyName == PropertyUtil.GetNameFor<AddLibraryViewModel>(this, viewModel => viewModel.ParentLibrary))
      {
        OkButtonCommand.RaiseCanExecuteChanged();
      }
    }
  }
}
