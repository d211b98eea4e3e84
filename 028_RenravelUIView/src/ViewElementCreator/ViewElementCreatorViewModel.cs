/*
 * Collects the options for a new view element and then opens the view element editor with them. On
 * navigation the view model reads the target library and category from the query parameters,
 * selects the library and fills in a default namespace. Setters that affect whether the editor can
 * be opened re-query the navigate command, so ConfigureCommands must have created it before any of
 * them runs. Running the command resolves the base or localized library, passes every collected
 * value to the editor and closes this view.
 */
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using MiriRa.Project;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;
using MiriRa.View;
using Renravel.UI.View.ViewElementEditor;

using Prism.Commands;
using Prism.Regions;

using System;
using System.Collections.ObjectModel;
using System.Linq;

using StringExtensions = System.StringExtensions;

namespace Renravel.UI.View.ViewElementCreator
{
    public class ViewElementCreatorViewModel : ViewModelBase, IViewElementCreatorViewModel
    {
        private String categoryName;
        private String countryCode;
        private Boolean isLocalized;
        private Boolean isBuiltIn;
        private Boolean isSystemElement;
        private Boolean isIgnoredOnPreview;
        private Boolean isAutoReferenced;
        private String namespaceRoot;
        private ILibraryDefinition libraryDefinition;
        private DelegateCommand navigateToViewElementEditorCommand;
        private ObservableCollection<ILibraryDefinition> libraryDefinitions;
        private IViewElementDefinition modeledFrom;
        /// <summary>
        /// Cached on first read of TagAggregationService.
        /// </summary>
        private ITagAggregationService tagAggregationService;
        private ObservableCollection<string> tagSuggestions;
        private ObservableCollection<IViewElementDefinition> viewElementDefinitions;
        private String viewElementName;
        /// <summary>
        /// Backing field for IsModeledFromAnotherViewElement.
        /// </summary>
        private Boolean isViewElementNeedsToBeReferenced;
        private String namespaceExtension;
        
        public ViewElementCreatorViewModel(IViewElementCreatorView view) : base(view)
        {
        }
        
        public DelegateCommand NavigateToViewElementEditorCommand
        {
            get 
            { 
                return navigateToViewElementEditorCommand; 
            }
            set
            {
                if (Object.Equals(navigateToViewElementEditorCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(NavigateToViewElementEditorCommand));

                navigateToViewElementEditorCommand = value;
                
                OnPropertyChanged(nameof(NavigateToViewElementEditorCommand));
            }
        }

        public String ViewElementName
        {
            get
            {
                return viewElementName;
            }
            set
            {
                // The ordinal comparison treats a change of letter case, such as "Header" to
                // "header", as a real change and raises notifications.
                if (String.Equals(viewElementName, value, StringComparison.Ordinal))
                {
                    return;
                }

                OnPropertyChanging(nameof(ViewElementName));

                viewElementName = value;
                
                OnPropertyChanged(nameof(ViewElementName));

                // The command's predicate reads the name, so the bound button is re-evaluated on
                // every change.
                NavigateToViewElementEditorCommand.RaiseCanExecuteChanged();
            }
        }

        public ObservableCollection<IViewElementDefinition> ViewElementDefinitions
        {
            get
            {
                // Loaded once on first read and cached, so definitions added later through the
                // service do not appear here.
                return viewElementDefinitions ?? (viewElementDefinitions = ViewElementDefinitionService.Current.RetrieveDefinitions(OperatingContext).ToObservable());
            }
        }

        public IViewElementDefinition ModeledFrom
        {
            get 
            {
                return modeledFrom;
            }
            set
            {
                if (Object.Equals(modeledFrom, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(ModeledFrom));

                modeledFrom = value;

                OnPropertyChanged(nameof(ModeledFrom));

                NavigateToViewElementEditorCommand.RaiseCanExecuteChanged();
            }
        }

        public Boolean IsModeledFromAnotherViewElement
        {
            get
            {
                return isViewElementNeedsToBeReferenced;
            }
            set
            {
                if (isViewElementNeedsToBeReferenced == value)
                {
                    return;
                }

                OnPropertyChanging(nameof(IsModeledFromAnotherViewElement));

                isViewElementNeedsToBeReferenced = value;
                
                OnPropertyChanged(nameof(IsModeledFromAnotherViewElement));
                
                // Unchecking the option also clears the chosen base element, so the editor then
                // receives a null BasedOnViewElementId.
                if (!isViewElementNeedsToBeReferenced)
                {
                    ModeledFrom = null;
                }

                NavigateToViewElementEditorCommand.RaiseCanExecuteChanged();
            }
        }

        public ObservableCollection<String> TagSuggestions
        {
            get
            {
                // Tags are sorted by name and reduced to their names, and the result is cached
                // after the first read.
                return tagSuggestions ?? (tagSuggestions = TagAggregationService.RetrieveCategoryTags(OperatingContext).OrderBy(tag=>tag.TagName).Select(tag => tag.TagName).ToObservable());
            }
        }

        public ITagAggregationService TagAggregationService
        {
            get
            {
                return tagAggregationService ?? (tagAggregationService = MiriRa.Taxonomy.TagAggregationService.Current);
            }
        }

        public String CategoryName
        {
            get
            {
                return categoryName;
            }

            set
            {
                if (String.Equals(categoryName, value, StringComparison.Ordinal))
                {
                    return;
                }

                OnPropertyChanging(nameof(CategoryName));
                
                categoryName = value;

                OnPropertyChanged(nameof(CategoryName));

                NavigateToViewElementEditorCommand.RaiseCanExecuteChanged();
            }
        }

        public ILibraryDefinition LibraryDefinition
        {
            get
            {
                return libraryDefinition;
            }
            set
            {
                if (Object.Equals(libraryDefinition, value))
                {
                    return;
                }

                // CountryCodes and IsLocalizationAvailable are derived from the library, so their
                // notifications are raised together with the library's own.
                OnPropertyChanging(nameof(CountryCodes));
                OnPropertyChanging(nameof(IsLocalizationAvailable));
                OnPropertyChanging(nameof(LibraryDefinition));

                libraryDefinition = value;

                OnPropertyChanged(nameof(NamespaceRoot));
                OnPropertyChanged(nameof(CountryCodes)); 
                OnPropertyChanged(nameof(IsLocalizationAvailable));
                OnPropertyChanged(nameof(LibraryDefinition));

                // The previous library's localization choice does not apply to the new one.
                // Turning IsLocalized off already clears CountryCode when it was on, and the
                // explicit reset covers the case where it was already off.
                IsLocalized = false;
                CountryCode = null;

                // ResolveDefaultNamespace reads LibraryDefinition.Name, so assigning a null
                // library throws here.
                ResolveDefaultNamespace();

                NavigateToViewElementEditorCommand.RaiseCanExecuteChanged();
            }
        }

        public Boolean IsLocalized
        {
            get
            {
                return isLocalized;   
            }
            set
            {
                if (isLocalized == value)
                {
                    return;
                }

                OnPropertyChanging(nameof(IsLocalized));

                isLocalized = value;
                
                OnPropertyChanged(nameof(IsLocalized));

                // Unchecking localization drops the chosen country code, which makes navigation
                // fall back to the base library.
                if(!isLocalized)
                {
                    CountryCode = null;
                }

                NavigateToViewElementEditorCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// This flag and the three below it do not affect command enablement; they are only passed
        /// through to the editor.
        /// </summary>
        public Boolean IsBuiltIn
        {
            get
            {
                return isBuiltIn;
            }

            set
            {
                if (isBuiltIn == value)
                {
                    return;
                }

                OnPropertyChanging(nameof(IsBuiltIn));

                isBuiltIn = value;

                OnPropertyChanged(nameof(IsBuiltIn));
            }
        }

        public Boolean IsSystemElement
        {
            get
            {
                return isSystemElement;
            }

            set
            {
                if (isSystemElement == value)
                {
                    return;
                }

                OnPropertyChanging(nameof(IsSystemElement));

                isSystemElement = value;

                OnPropertyChanged(nameof(IsSystemElement));
            }
        }

        public Boolean IsIgnoredOnPreview
        {
            get
            {
                return isIgnoredOnPreview;
            }

            set
            {
                if (isIgnoredOnPreview == value)
                {
                    return;
                }

                OnPropertyChanging(nameof(IsIgnoredOnPreview));

                isIgnoredOnPreview = value;

                OnPropertyChanged(nameof(IsIgnoredOnPreview));
            }
        }

        public Boolean IsAutoReferenced
        {
            get
            {
                return isAutoReferenced;
            }

            set
            {
                if (isAutoReferenced == value)
                {
                    return;
                }

                OnPropertyChanging(nameof(IsAutoReferenced));

                isAutoReferenced = value;
                
                OnPropertyChanged(nameof(IsAutoReferenced));
            }
        }

        public String NamespaceRoot
        {
            get
            {
                return namespaceRoot;
            }
            set
            {
                if (String.Equals(namespaceRoot, value, StringComparison.Ordinal))
                {
                    return;
                }

                OnPropertyChanging(nameof(NamespaceRoot));

                namespaceRoot = value;
                
                OnPropertyChanged(nameof(NamespaceRoot));
            }
        }

        /// <summary>
        /// A new collection is built from the keys of the library's localization libraries on every
        /// read, so callers should not keep it expecting updates. It throws if no library is
        /// selected.
        /// </summary>
        public ObservableCollection<String> CountryCodes
        {
            get
            {
                return LibraryDefinition.LocalizationLibraries.Select(entry => entry.Key).ToObservable();
            }
        }

        public String NamespaceExtension
        {
            get
            {
                return namespaceExtension;
            }

            set
            {
                if (String.Equals(namespaceExtension, value, StringComparison.Ordinal))
                {
                    return;
                }

                OnPropertyChanging(nameof(NamespaceExtension));

                namespaceExtension = value;

                OnPropertyChanged(nameof(NamespaceExtension));
            }
        }

        public String CountryCode
        {
            get
            {
                return countryCode;
            }

            set
            {
                if (String.Equals(countryCode, value, StringComparison.Ordinal))
                {
                    return;
                }

                OnPropertyChanging(nameof(CountryCode));

                countryCode = value;

                OnPropertyChanged(nameof(CountryCode));

                NavigateToViewElementEditorCommand.RaiseCanExecuteChanged();
            }
        }

        public Boolean IsLocalizationAvailable
        {
            get 
            {
                // The null check lets bindings read this property before any library has been
                // chosen.
                return LibraryDefinition != null && LibraryDefinition.LocalizationLibraries.Any();
            }
        }

        public ObservableCollection<ILibraryDefinition> LibraryDefinitions
        {
            get
            {
                // Only writable libraries that are not themselves localizations are offered. The
                // list is cached after the first read.
                return libraryDefinitions ?? (libraryDefinitions = LibraryDefinitionService.Current.RetrieveLibraries().Where(library=>!library.IsReadOnly && library.LocalizationCountryCode == null).ToObservable());
            }
        }

        protected override void OnNavigatingTo(NavigationContext navigationContext)
        {
            base.OnNavigatingTo(navigationContext);
            
            var parameters = new ViewElementCreatorNavigationParameters(navigationContext.Parameters);

            // First throws when no offered library matches, for example when the query carried no
            // library id or named a read-only or localized library.
            LibraryDefinition = LibraryDefinitions.First(library=> library.Id == parameters.LibraryId);
            
            // Called again because the LibraryDefinition setter returns early when the same
            // library is assigned, which would otherwise leave a namespace from an earlier visit.
            ResolveDefaultNamespace();

            // Set last so that the command's enablement is re-evaluated once the library and
            // namespace are in place.
            CategoryName = parameters.CategoryName;
        }

        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();

            // The predicate keeps the command disabled until CanNavigateToViewElementEditor
            // passes.
            NavigateToViewElementEditorCommand = new DelegateCommand(NavigateToViewElementEditor, CanNavigateToViewElementEditor);
        }
        
        private void ResolveDefaultNamespace()
        {
            // For a library named "Core" the root becomes "Core.View.Element" and the
            // user-editable extension starts out empty.
            NamespaceRoot = String.Format("{0}.View.Element", LibraryDefinition.Name);
            NamespaceExtension = String.Empty;
        }

        private NamespaceInfo CreateNamespaceInfo(ILibraryDefinition libraryDefinition)
        {
            // Only the NamespaceExtension of the result is passed on to the editor.
            return new NamespaceInfo(NamespaceExtension, libraryDefinition, ModelType.ViewElement);
        }

        private Identifier ResolveBaseViewElementId()
        {
            // Null when no base element was chosen, which the editor receives as "not based on
            // another element".
            return ModeledFrom == null ? null : ModeledFrom.Id;
        }

        private void NavigateToViewElementEditor()
        {
            // With no country code the base library is used; otherwise the localization library
            // stored under that code is looked up. The editor is built for that library's id,
            // while LibraryId below still carries the base library's id.
            var definitionLibrary = StringExtensions.IsEmpty(CountryCode) ? LibraryDefinition : LibraryDefinition.LocalizationLibraries[CountryCode];

            NavigationService.Current.NavigateTo<ViewElementEditorNavigationParameters, IViewElementEditorViewModel>(RegionNames.PrimaryWorkSpace, new ViewElementEditorNavigationParameters(definitionLibrary.Id)
            {
                Name = ViewElementName,
                LibraryId = LibraryDefinition.Id,
                CategoryName = CategoryName,
                NamespaceExtension = CreateNamespaceInfo(definitionLibrary).NamespaceExtension,
                BasedOnViewElementId = ResolveBaseViewElementId(),
                IsAutoReferenced = IsAutoReferenced,
                IsBuiltIn = IsBuiltIn,
                IsIgnoredOnPreview = IsIgnoredOnPreview,
                IsSystemElement = IsSystemElement,
            });

            // The creator closes only after navigation has been requested, so the editor receives
            // values that are still current.
            ExecuteCloseCommand();
        }

        private Boolean CanNavigateToViewElementEditor()
        {
            // Enabled only when a name is entered and the category differs, ordinally and
            // case-sensitively, from the current project's name. For example, the name "Header"
            // with a category equal to the project name leaves the command disabled.
            return StringExtensions.IsNotEmpty(ViewElementName) && CategoryName != ProjectDefinition.Current.Name;
        }
    }
}
