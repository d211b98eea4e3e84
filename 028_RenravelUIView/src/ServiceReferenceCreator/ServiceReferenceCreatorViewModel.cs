/*
 * Backs a dialog that gathers what a new web service reference needs (library, namespace,
 * category, name, and REST, SOAP or gRPC type), then opens the matching editor. Navigation
 * parameters seed the library, namespace parts and category when the view is entered, and later
 * edits to the gating properties refresh the command's can-execute state. Running the command
 * checks the name for duplicates across all three reference kinds and against the library name,
 * and shows a dialog on the first clash. On success it navigates to the editor for the chosen type
 * and closes this view. Setters that refresh the command need ConfigureCommands to have created it
 * first.
 */
using System;
using System.Linq;
using Renravel.Common;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Project;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;
using MiriRa.WebService;
using Renravel.UI.View.ServiceReferenceEditor;
using Prism.Commands;
using Prism.Regions;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Renravel.UI.View.ServiceReferenceCreator
{
    public class ServiceReferenceCreatorViewModel : ViewModelBase, IServiceReferenceCreatorViewModel
    {
        #region Constructor

        public ServiceReferenceCreatorViewModel(IServiceReferenceCreatorView view)
            : base(view)
        {
        }

        #endregion




        #region Public Properties

        private string _categoryName;
        public string CategoryName
        {
            get { return _categoryName; }
            set
            {
                if (_categoryName == value) return;

                OnPropertyChanging(nameof(CategoryName));
                _categoryName = value;
                OnPropertyChanged(nameof(CategoryName));

                // Raising here lets bound controls re-query
                // CanExecuteNavigateToServiceReferenceEditorCommand, which compares CategoryName
                // against the current project name.
                NavigateToServiceReferenceEditorCommand.RaiseCanExecuteChanged();
            }
        }

        private string _serviceReferenceName;
        public string ServiceReferenceName
        {
            get { return _serviceReferenceName; }
            set
            {
                if (_serviceReferenceName == value) return;

                OnPropertyChanging(nameof(ServiceReferenceName));
                _serviceReferenceName = value;
                OnPropertyChanged(nameof(ServiceReferenceName));

                NavigateToServiceReferenceEditorCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Read on every access, so it follows the current project's type rather than a value
        /// captured at construction.
        /// </summary>
        public bool IsImplementationProject => ProjectDefinition.Current.ProjectType == Dal.Interface.DataCarrier.Project.ProjectType.Implementation;

        private string _namespaceRoot;
        public string NamespaceRoot
        {
            get
            {
                return _namespaceRoot;
            }
            set
            {
                // With an ordinal comparison, values that differ only in case still count as a
                // change and raise notifications.
                if (string.Equals(_namespaceRoot, value, System.StringComparison.Ordinal)) return;

                OnPropertyChanging(nameof(NamespaceRoot));
                _namespaceRoot = value;
                OnPropertyChanged(nameof(NamespaceRoot));
            }
        }

        private ObservableCollection<string> _tagSuggestions;
        public ObservableCollection<string> TagSuggestions
        {
            get
            {
                // Built on first read and then cached: tags are sorted by name, projected to names
                // and wrapped as an observable collection, so tags added later do not appear here.
                return _tagSuggestions ?? (_tagSuggestions =
                           TagAggregationService.RetrieveCategoryTags(OperatingContext)
                               .OrderBy(tag => tag.TagName)
                               .Select(tag => tag.TagName)
                               .ToObservable());
            }
        }

        private ITagAggregationService _tagAggregationService;
        /// <summary>
        /// Resolved from the service's Current instance on first use, then kept for later reads.
        /// </summary>
        public ITagAggregationService TagAggregationService => _tagAggregationService ?? (_tagAggregationService = MiriRa.Taxonomy.TagAggregationService.Current);

        private DelegateCommand _navigateToProcessEditorCommand;
        public DelegateCommand NavigateToServiceReferenceEditorCommand
        {
            get { return _navigateToProcessEditorCommand; }
            set
            {
                if (Equals(_navigateToProcessEditorCommand, value)) return;

                OnPropertyChanging(nameof(NavigateToServiceReferenceEditorCommand));
                _navigateToProcessEditorCommand = value;
                OnPropertyChanged(nameof(NavigateToServiceReferenceEditorCommand));
            }
        }

        private ServiceReferenceType _referenceType;
        public ServiceReferenceType ReferenceType
        {
            get { return _referenceType; }
            set
            {
                if (_referenceType == value) return;

                OnPropertyChanging(nameof(ReferenceType));
                _referenceType = value;
                OnPropertyChanged(nameof(ReferenceType));
                NavigateToServiceReferenceEditorCommand.RaiseCanExecuteChanged();
            }
        }

        private ILibraryDefinition _libraryDefinition;
        public ILibraryDefinition LibraryDefinition
        {
            get { return _libraryDefinition; }
            set
            {
                if (Equals(_libraryDefinition, value)) return;

                OnPropertyChanging(nameof(LibraryDefinition));
                _libraryDefinition = value;
                OnPropertyChanged(nameof(LibraryDefinition));
                // Changing the library resets the namespace to the library name with an empty
                // extension; OnNavigatingTo then overwrites both through SetNamespaceParts.
                NamespaceRoot = LibraryDefinition.Name;
                NamespaceExtension = string.Empty;
                NavigateToServiceReferenceEditorCommand.RaiseCanExecuteChanged();
            }
        }

        private string _namespaceExtension;
        public string NamespaceExtension
        {
            get { return _namespaceExtension; }
            set
            {
                if (string.Equals(_namespaceExtension, value, System.StringComparison.Ordinal)) return;

                OnPropertyChanging(nameof(NamespaceExtension));
                _namespaceExtension = value;
                OnPropertyChanged(nameof(NamespaceExtension));
                NavigateToServiceReferenceEditorCommand.RaiseCanExecuteChanged();
            }
        }

        private IEnumerable<ILibraryDefinition> _libraryDefinitions;
        /// <summary>
        /// RetrieveLibraries is called on first access only. The filter keeps libraries that are
        /// not read-only and have no localization country code, and OnNavigatingTo picks its
        /// library from this set.
        /// </summary>
        public IEnumerable<ILibraryDefinition> LibraryDefinitions => _libraryDefinitions ??
                                                                 (_libraryDefinitions =
                                                                     LibraryDefinitionService.Current
                                                                         .RetrieveLibraries()
                                                                         .Where(library => !library.IsReadOnly &&
                                                                                           library.LocalizationCountryCode.IsNullOrEmpty()));

        #endregion




        #region Overrides

        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();

            // Created here so the property setters can call RaiseCanExecuteChanged; until this
            // runs, the backing field is null.
            NavigateToServiceReferenceEditorCommand =
                new DelegateCommand(ExecuteNavigateToServiceReferenceEditorCommand,
                                    CanExecuteNavigateToServiceReferenceEditorCommand);
        }

        protected override void OnNavigatingTo(NavigationContext navigationContext)
        {
            base.OnNavigatingTo(navigationContext);

            // Wraps the raw navigation parameters so the library id, namespace extension and
            // category name can be read.
            var navigationParameters = new ServiceReferenceCreatorNavigationParameters(navigationContext.Parameters);
            // First throws InvalidOperationException when no filtered library has the given id,
            // for example when that library is read-only or localized.
            LibraryDefinition = LibraryDefinitions.First(library => library.Id == navigationParameters.LibraryId);
            // Must follow the library assignment, because NamespaceInfo is built from
            // LibraryDefinition and the assignment above would otherwise clear the parsed
            // extension.
            SetNamespaceParts(navigationParameters.NamespaceExtension);
            CategoryName = navigationParameters.CategoryName;
        }

        #endregion



        #region Helpers

        private void SetNamespaceParts(string namespaceName)
        {
            // NamespaceInfo splits the given namespace name into a root and an extension for a
            // service reference in the current library.
            var namespaceInfo = new NamespaceInfo(namespaceName, LibraryDefinition, ModelType.ServiceReference);
            NamespaceRoot = namespaceInfo.NamespaceRoot;
            // The extension is stored with a leading dot when present: an extension of Orders
            // becomes .Orders, while an empty one stays empty.
            NamespaceExtension = $"{(namespaceInfo.NamespaceExtension.IsNotEmpty() ? "." : string.Empty)}{namespaceInfo.NamespaceExtension}";
        }

        private bool ValidateServiceReferenceName()
        {
            // Duplicate checks run REST, then SOAP, then gRPC; the first hit shows an information
            // dialog and returns false without running the remaining checks.
            if (RestServiceReferenceDefinitionService.Current.IsDuplicateName(ServiceReferenceName, LibraryDefinition, OperatingContext))
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.Information, $"A Web Service named {ServiceReferenceName} already exists.", "Enter a unique name and try again.");
                return false;
            }

            if (SoapServiceReferenceDefinitionService.Current.IsDuplicateName(ServiceReferenceName, LibraryDefinition, OperatingContext))
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.Information, $"A Web Service named {ServiceReferenceName} already exists.", "Enter a unique name and try again.");
                return false;
            }

            if (GrpcServiceReferenceDefinitionService.Current.IsDuplicateName(ServiceReferenceName, LibraryDefinition, OperatingContext))
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.Information, $"A Web Service named {ServiceReferenceName} already exists.", "Enter a unique name and try again.");
                return false;
            }

            // Plain == is case-sensitive, so a name that differs from the library name only in
            // case passes this check.
            if (ServiceReferenceName == LibraryDefinition.Name)
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.Information, $@"A Web Service cannot be named the same as the Project ({ServiceReferenceName}).", "Enter a different name and try again.");
                return false;
            }

            return true;
        }

        #endregion



        #region Delegated Commands

        private bool CanExecuteNavigateToServiceReferenceEditorCommand()
        {
            // Duplicate names are not checked here; ValidateServiceReferenceName does that at
            // execution, where a clash shows a dialog.
            return ServiceReferenceName.IsNotEmpty() &&
                   CategoryName != ProjectDefinition.Current.Name;
        }

        private void ExecuteNavigateToServiceReferenceEditorCommand()
        {
            // A failed validation leaves the view open so the user can change the name.
            if (ValidateServiceReferenceName())
            {
                if (ReferenceType == ServiceReferenceType.Rest)
                {
                    // The branches differ only in the editor view-model interface. Each passes the
                    // library id, type, name, category and dot-prefixed extension to the primary
                    // workspace region.
                    NavigationService.Current.NavigateTo<ServiceReferenceEditorNavigationParameters, IRestServiceReferenceEditorViewModel>(RegionNames.PrimaryWorkSpace, new ServiceReferenceEditorNavigationParameters(LibraryDefinition.Id, ReferenceType) { ServiceReferenceName = ServiceReferenceName, CategoryName = CategoryName, NamespaceExtension = NamespaceExtension });
                }
                else if (ReferenceType == ServiceReferenceType.Soap)
                {
                    NavigationService.Current.NavigateTo<ServiceReferenceEditorNavigationParameters, ISoapServiceReferenceEditorViewModel>(RegionNames.PrimaryWorkSpace, new ServiceReferenceEditorNavigationParameters(LibraryDefinition.Id, ReferenceType) { ServiceReferenceName = ServiceReferenceName, CategoryName = CategoryName, NamespaceExtension = NamespaceExtension });
                }
                else if (ReferenceType == ServiceReferenceType.Grpc)
                {
                    NavigationService.Current.NavigateTo<ServiceReferenceEditorNavigationParameters, IGrpcServiceReferenceEditorViewModel>(RegionNames.PrimaryWorkSpace, new ServiceReferenceEditorNavigationParameters(LibraryDefinition.Id, ReferenceType) { ServiceReferenceName = ServiceReferenceName, CategoryName = CategoryName, NamespaceExtension = NamespaceExtension });
                }

                // Runs after whichever branch is taken, closing this creator once validation has
                // passed.
                ExecuteCloseCommand();
            }
        }

        #endregion
    }
}
