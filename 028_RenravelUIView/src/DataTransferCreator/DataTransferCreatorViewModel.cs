/*
 * Collects the inputs for a new data transfer and opens the matching editor. The inputs are a
 * name, a category, a target library, a host originator and an optional base data transfer.
 * OnNavigatingTo reads the library id and category from the navigation parameters, then loads that
 * library's originators. Each setter that affects creation calls RaiseCanExecuteChanged so the
 * create command's enabled state follows the form. Because the setters dereference the command,
 * ConfigureCommands must create it before any of them runs. When the command runs, it checks that
 * the name is unique, builds editor parameters, navigates by originator type and closes this view.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.DataTransfer;
using MiriRa.ExternalService;
using MiriRa.Project;
using MiriRa.Taxonomy;
using MiriRa.WebService;
using Renravel.UI.View.DataTransferEditor;
using Prism.Commands;
using Prism.Regions;

#endregion

namespace Renravel.UI.View.DataTransferCreator
{
   /// <summary>
   /// Represents the logic controlling the <see cref="DataTransferCreatorView"/>.
   /// </summary>
   public class DataTransferCreatorViewModel : ViewModelBase, IDataTransferCreatorViewModel
   {
      #region Fields

      private string _categoryName;
      private string _dataTransferName;
      private bool _isModeledFromAnotherDataTransfer;
      private ILibraryDefinition _libraryDefinition;
      /// <summary>
      /// Holds the deferred Where query, not a list, so the read-only and localization filter is
      /// re-applied each time LibraryDefinitions is enumerated.
      /// </summary>
      private IEnumerable<ILibraryDefinition> _libraryDefinitions;
      private IDataTransferDefinition _modeledFrom;
      private IDataTransferOriginatorDefinition _originatorModel;
      private ITagAggregationService _tagAggregationService;
      /// <summary>
      /// Null means the tag names have not been loaded yet; after the first read of TagSuggestions
      /// the list is reused.
      /// </summary>
      private List<string> _tagSuggestions;
      private DelegateCommand _navigateToDataTransferEditorCommand;
      private ObservableCollection<IDataTransferOriginatorDefinition> _originatorModels;

      #endregion

      /// <summary>
      /// The name of the category to which the new data transfer will participate.
      /// </summary>
      public string CategoryName
      {
         get => _categoryName;

         set
         {
            // The ordinal comparison counts a case-only edit as a change, and an identical value
            // returns before any notification is raised.
            if (string.Equals(_categoryName, value, StringComparison.Ordinal))
            {
               return;
            }

            OnPropertyChanging();
            _categoryName = value;
            OnPropertyChanged();
            // The category takes part in CanCreateDataTransfer, so the button state is re-queried
            // after every real change.
            NavigateToDataTransferEditorCommand.RaiseCanExecuteChanged();
         }
      }

      /// <inheritdoc/>
      protected override void ConfigureCommands()
      {
         base.ConfigureCommands();

         // DelegateCommand calls CanCreateDataTransfer again each time a setter raises
         // RaiseCanExecuteChanged.
         NavigateToDataTransferEditorCommand = new DelegateCommand(CreateDataTransfer, CanCreateDataTransfer);
      }

      /// <inheritdoc/>
      protected override void OnNavigatingTo(NavigationContext navigationContext)
      {
         base.OnNavigatingTo(navigationContext);

         var navigationParameters = new DataTransferCreatorNavigationParameters(navigationContext.Parameters);
         // First throws if no writable, non-localized library carries the requested id.
         LibraryDefinition = LibraryDefinitions.First(library => library.Id == navigationParameters.LibraryId);
         // This must follow the library assignment because ConfigureOriginators reads
         // LibraryDefinition.ModelDefinitions; a list that is already filled is kept.
         ConfigureOriginators();

         // The category is applied last, and its setter refreshes the command state with the
         // library and originators already in place.
         CategoryName = navigationParameters.CategoryName;
      }

      /// <summary>
      /// Represents a user-specified name for the new data transfer.
      /// </summary>
      public string DataTransferName
      {
         get => _dataTransferName;

         set
         {
            if (string.Equals(_dataTransferName, value, StringComparison.Ordinal))
            {
               return;
            }

            OnPropertyChanging();
            _dataTransferName = value;
            OnPropertyChanged();
            NavigateToDataTransferEditorCommand.RaiseCanExecuteChanged();
         }
      }

      /// <summary>
      /// Represents the list of auto-complete suggestions available for the Tags text box.
      /// </summary>
      public ObservableCollection<string> TagSuggestions
      {
         get
         {
            // The service is queried once, and the tag names are sorted by TagName before caching.
            if (_tagSuggestions == null)
            {
               _tagSuggestions = new List<string>();
               _tagSuggestions.AddRange(TagAggregationService.RetrieveCategoryTags(OperatingContext)
                                                             .OrderBy(tag => tag.TagName)
                                                             .Select(tag => tag.TagName));
            }

            return _tagSuggestions.ToObservable();
         }
      }

      /// <summary>
      /// Represents the service used to facilitate the aggregation of runtime category tags.
      /// </summary>
      public ITagAggregationService TagAggregationService => _tagAggregationService ?? (_tagAggregationService = MiriRa.Taxonomy.TagAggregationService.Current);

      /// <summary>
      /// Represents a command used to navigate to the <see cref="DataTransferEditorView"/>.
      /// </summary>
      public DelegateCommand NavigateToDataTransferEditorCommand
      {
         get
         {
            return _navigateToDataTransferEditorCommand;
         }

         set
         {
            if (Equals(_navigateToDataTransferEditorCommand, value))
            {
               return;
            }

            OnPropertyChanging();
            _navigateToDataTransferEditorCommand = value;
            OnPropertyChanged();
         }
      }

      /// <summary>
      /// Indicates whether the data transfer will inherit from an existing data transfer.
      /// </summary>
      public bool IsInheritanceAvailable
      {
         get
         {
            // This has no backing field; the OriginatorModel setter announces its changes.
            return OriginatorModel != null;
         }
      }

      /// <summary>
      /// Indicates whether <see cref="IDataTransferDefinition.ModeledFromId"/> will be set on the new data transfer.
      /// </summary>
      public bool IsModeledFromAnotherDataTransfer
      {
         get => _isModeledFromAnotherDataTransfer;

         set
         {
            if (_isModeledFromAnotherDataTransfer == value)
            {
               return;
            }

            OnPropertyChanging();
            _isModeledFromAnotherDataTransfer = value;
            OnPropertyChanged();

            // Switching the option off clears ModeledFrom, so RetrieveModeledFromDataTransferId
            // then yields null and no base id reaches the editor.
            if (!_isModeledFromAnotherDataTransfer)
            {
               ModeledFrom = null;
            }

            NavigateToDataTransferEditorCommand.RaiseCanExecuteChanged();
         }
      }

      /// <summary>
      /// Represents the data transfer from which the new data transfer is modeled.
      /// </summary>
      public IDataTransferDefinition ModeledFrom
      {
         get => _modeledFrom;

         set
         {
            if (Equals(_modeledFrom, value))
            {
               return;
            }

            OnPropertyChanging();
            _modeledFrom = value;
            OnPropertyChanged();
            NavigateToDataTransferEditorCommand.RaiseCanExecuteChanged();
         }
      }

      /// <summary>
      /// Indicates whether the service is an implementation of an interface (<see cref="ProjectType.Interface"/>).
      /// </summary>
      public bool IsImplementationProject
      {
         get
         {
            // True only when the current project's type is ProjectType.Implementation.
            return ProjectDefinition.Current.ProjectType is ProjectType.Implementation;
         }
      }

      /// <summary>
      /// Represents the host originator from which the new data transfer is being created.
      /// </summary>
      public IDataTransferOriginatorDefinition OriginatorModel
      {
         get => _originatorModel;

         set
         {
            if (Equals(_originatorModel, value))
            {
               return;
            }

            // IsInheritanceAvailable and AvailableBaseModels are derived from the originator, so
            // their Changing and Changed notifications bracket the assignment together with this
            // property's own.
            OnPropertyChanging(nameof(IsInheritanceAvailable));
            OnPropertyChanging(nameof(AvailableBaseModels));
            OnPropertyChanging();

            _originatorModel = value;

            OnPropertyChanged(nameof(IsInheritanceAvailable));
            OnPropertyChanged(nameof(AvailableBaseModels));
            OnPropertyChanged();

            // Base models belong to one originator, so resetting the option, and with it
            // ModeledFrom, keeps a base picked for the previous originator from carrying over.
            IsModeledFromAnotherDataTransfer = false;
            NavigateToDataTransferEditorCommand.RaiseCanExecuteChanged();
         }
      }

      /// <summary>
      /// Represents the collection of available originators from referenced libraries.
      /// </summary>
      public ObservableCollection<IDataTransferOriginatorDefinition> OriginatorModels
      {
         get => _originatorModels;

         set
         {
            // Changing is raised before the equality check here, so assigning the same collection
            // raises Changing but not Changed.
            OnPropertyChanging();

            if (Equals(OriginatorModels, value))
            {
               return;
            }

            _originatorModels = value;
            OnPropertyChanged();
         }
      }

      /// <summary>
      /// The library definition under which the transfer will be created.
      /// </summary>
      public ILibraryDefinition LibraryDefinition
      {
         get => _libraryDefinition;

         set
         {
            if (Equals(_libraryDefinition, value))
            {
               return;
            }

            OnPropertyChanging();
            _libraryDefinition = value;
            OnPropertyChanged();
            NavigateToDataTransferEditorCommand.RaiseCanExecuteChanged();
         }
      }

      /// <summary>
      /// Represents the collection of available data transfers list which can be used as base model for current Data Transfer.
      /// </summary>
      public ObservableCollection<IDataTransferDefinition> AvailableBaseModels
      {
         get
         {
            // A new collection is built and the service is queried on every read; with no
            // originator the collection is empty.
            var dataTransfers = new ObservableCollection<IDataTransferDefinition>();

            if (OriginatorModel != null)
            {
               // Passing excludedDataTransfer as null leaves every definition of the originator in
               // the result.
               dataTransfers.AddRange(DataTransferDefinitionService.Current.FindDefinitionsForOriginator(OriginatorModel, excludedDataTransfer: null, operatingContext: OperatingContext));
            }

            return dataTransfers;
         }
      }

      /// <summary>
      /// The list of library definitions under which the transfer will be created.
      /// </summary>
      public IEnumerable<ILibraryDefinition> LibraryDefinitions
      {
         get
         {
            // Only libraries that are not read-only and have no localization country code are
            // offered; the service is called once and the query is cached.
            return _libraryDefinitions ?? (_libraryDefinitions = LibraryDefinitionService.Current.RetrieveLibraries().Where(library => !library.IsReadOnly && library.LocalizationCountryCode.IsNullOrEmpty()));
         }
      }

      #region Construction

      /// <summary>
      /// Constructs the view model used to display this view.
      /// </summary>
      public DataTransferCreatorViewModel(IDataTransferCreatorView view)
         : base(view)
      {
      }

      #endregion

      #region Implementation

      private void ConfigureOriginators()
      {
         // Originators are loaded only while the collection is null or empty, sorted by
         // DisplayName from the library's model definitions.
         if (OriginatorModels.IsNullOrEmpty())
         {
            OriginatorModels =
               LibraryDefinition.ModelDefinitions.OfType<IDataTransferOriginatorDefinition>().OrderBy(originator => originator.DisplayName).ToObservable();
         }
      }

      private bool CanCreateDataTransfer()
      {
         // Creation is enabled when the name is non-empty, an originator is chosen and the
         // category differs from the current project's name. For example, a category equal to the
         // project name keeps the button disabled even when the other fields are filled.
         return DataTransferName.IsNotEmpty()
                && CategoryName != ProjectDefinition.Current.Name
                && OriginatorModel != null;
      }

      private void CreateDataTransfer()
      {
         // Uniqueness is checked only on execution; when the check fails, a dialog is shown and
         // this view stays open with its inputs intact.
         if (!ConfirmNameNotInUse())
         {
            return;
         }

         // Library and originator ids go to the constructor; the base id is null unless a base
         // model was chosen.
         DataTransferEditorNavigationParameters dataTransferEditorNavigationParameters =
            new DataTransferEditorNavigationParameters(LibraryDefinition.Id, OriginatorModel.Id)
            {
               DataTransferName = DataTransferName,
                  CategoryName = CategoryName,
                  BasedOnDataTransferId = RetrieveModeledFromDataTransferId()
            };

         // The editor view model is picked by the originator's runtime type, and the first
         // matching case wins. An originator matching none of the cases causes no navigation.
         switch (OriginatorModel)
         {
            case IRestServiceReferenceDefinition _:
               NavigationService.Current.NavigateTo<DataTransferEditorNavigationParameters, IRestServiceReferenceDataTransferEditorViewModel>(RegionNames.PrimaryWorkSpace,
                                                                                                                                              dataTransferEditorNavigationParameters);
               break;
            case ISoapServiceReferenceDefinition _:
               NavigationService.Current.NavigateTo<DataTransferEditorNavigationParameters, ISoapServiceReferenceDataTransferEditorViewModel>(RegionNames.PrimaryWorkSpace,
                                                                                                                                               dataTransferEditorNavigationParameters);
               break;
            case IGrpcServiceReferenceDefinition _:
               NavigationService.Current.NavigateTo<DataTransferEditorNavigationParameters, IGrpcServiceReferenceDataTransferEditorViewModel>(RegionNames.PrimaryWorkSpace,
                                                                                                                                               dataTransferEditorNavigationParameters);
               break;
            case IExternalReferenceDefinition _:
               NavigationService.Current.NavigateTo<DataTransferEditorNavigationParameters, IExternalReferenceDataTransferEditorViewModel>(RegionNames.PrimaryWorkSpace,
                                                                                                                                            dataTransferEditorNavigationParameters);
               break;
         }

         // Closing follows the switch whether or not a case matched, once the name check has
         // passed.
         ExecuteCloseCommand();
      }

      private Identifier RetrieveModeledFromDataTransferId()
      {
         // This is null when no base data transfer is selected.
         return ModeledFrom?.Id;
      }

      private bool ConfirmNameNotInUse()
      {
         // Only definitions of the same originator are searched, and == compares names
         // case-sensitively. For example, "Order" and "order" are treated as different names.
         if (DataTransferDefinitionService.Current.FindDefinitionsForOriginator(OriginatorModel, excludedDataTransfer: null, operatingContext: OperatingContext).Any(o => o.Name == DataTransferName))
         {
            ConfirmationDialogService.Current.Show(ConfirmationType.Information,
                                                   $"A Data Contract named {DataTransferName} already exists.",
                                                   "Enter a unique name and try again.");
            return false;
         }

         return true;
      }

      #endregion
   }
}
