/*
 * Drives the home screen for a project's implementation library. It lists category tags, shows the
 * models tagged with the selected category filtered by one model type, and starts the create,
 * edit, delete and navigation flows for those models. Category tags come from
 * TagAggregationService and are rebuilt by RefreshCategoryList on navigation, project reload,
 * version-control events, category saves and completed refactorings. Selecting a tag goes through
 * SelectCategoryTag, which picks a default type filter and refills the shared model list via
 * RefreshCategoryModelDefinitions. Counts, Can* flags and pane visibility are computed on read
 * from SelectedCategory and that list, so change notifications for them are raised by hand
 * whenever either changes. Deletes open a modal refactoring window whose completion refreshes the
 * list.
 */
namespace Renravel.UI.View.Home
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using Prism.Commands;
    using Renravel.Common;
    using Renravel.Common.Configuration;
    using Renravel.Common.Identifiers;
    using Renravel.Common.Utility;
    using Renravel.Infrastructure;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.Region;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa;
    using MiriRa.Common;
    using MiriRa.DataTransfer;
    using MiriRa.Entity;
    using MiriRa.Events;
    using MiriRa.ExternalService;
    using MiriRa.QueryService;
    using MiriRa.Refactoring;
    using MiriRa.Project;
    using MiriRa.Taxonomy;
    using MiriRa.View;
    using MiriRa.WebService;
    using Renravel.UI.View.DataTransferCreator;
    using Renravel.UI.View.DataTransferEditor;
    using Renravel.UI.View.ViewElementPackEditor;
    using Renravel.UI.View.EntityCreator;
    using Renravel.UI.View.EntityEditor;
    using Renravel.UI.View.ExternalReferenceEditor;
    using Renravel.UI.View.LocalizationEditor;
    using Renravel.UI.View.ProjectEditor;
    using Renravel.UI.View.Refactoring;
    using Renravel.UI.View.ResourceEditor;
    using Renravel.UI.View.ServiceReferenceCreator;
    using Renravel.UI.View.QueryServiceEditor;
    using Renravel.UI.View.ViewEditor;
    using Renravel.UI.View.ViewEditorCommon;

    /// <summary>
    /// View model behind IImplementationHomeView. The view is handed to the base constructor, and
    /// commands are built in ConfigureCommands.
    /// </summary>
    public class ImplementationHomeViewModel : ViewModelBase, IImplementationHomeViewModel
    {
        #region Field Declarations

        /// <summary>
        /// Created lazily by the CategoryTags getter. It is then cleared and refilled in place, so
        /// bound views keep the same collection instance.
        /// </summary>
        private ObservableCollection<CategoryTagViewItem> _CategoryTags;
        /// <summary>
        /// The one list of models shown for the selected category under the current type filter. It
        /// is readonly and only cleared and refilled, so anything bound to it stays attached across
        /// refreshes.
        /// </summary>
        private readonly ObservableCollection<IModelDefinition> _CategorizedModelDefinitions;
        /// <summary>
        /// Mirrors the last LocationAvailabilityChangeEvent. It starts true in the constructor,
        /// before any event has arrived.
        /// </summary>
        private bool _IsLocationAvailable;

        private DelegateCommand<CategoryTagViewItem> _ClickCategoryCommand;
        private DelegateCommand _CloseCategoryCommand;
        private DelegateCommand<IModelDefinition> _DeleteModelCommand;
        private DelegateCommand<IModelDefinition> _NavigateToModelCommand;
        private DelegateCommand _EditLocaleCommand;
        private DelegateCommand _AddEntityCommand;
        private DelegateCommand _AddQueryServiceCommand;
        private DelegateCommand _AddServiceReferenceCommand;
        private DelegateCommand _AddDataTransferCommand;
        private DelegateCommand _AddExternalReferenceCommand;
        private DelegateCommand<ModelType?> _ChangeFilteredModelTypesCommand;
        private DelegateCommand _AddCategoryCommand;
        private DelegateCommand _EditProjectCommand;
        private DelegateCommand _AddEnumerationCommand;
        private DelegateCommand _AddViewCommand;
        private DelegateCommand _AddViewResourceCommand;
        private ICommand _AddElementPackCommand;

        /// <summary>
        /// Never holds the individual REST, SOAP or gRPC reference types: the FilteredModelType
        /// setter folds those into ServiceReference.
        /// </summary>
        private ModelType _FilteredModelType;
        /// <summary>
        /// Null means no category is open. Most derived properties below read this to decide
        /// between an empty and a populated result.
        /// </summary>
        private CategoryTagViewItem _SelectedCategory;

        #endregion

        #region Property Definitions

        /// <summary>
        /// The window title follows the current project's name and is read fresh on every access.
        /// </summary>
        public override string Title => ProjectName;

        /// <summary>
        /// Reads the static Current project on every access, so every property built on it reflects
        /// whichever project is loaded at the time of the read.
        /// </summary>
        public IProjectDefinition ProjectDefinition => MiriRa.Project.ProjectDefinition.Current;

        public string ProjectName => this.ProjectDefinition.Name;

        public string ProjectLocation => this.ProjectDefinition.LocationDco.Name;

        public bool IsProjectUnderVersionControl
        {
            // True only when the current project's location type equals this one LocationType
            // value. Any other location type reports false.
            get { return MiriRa.Project.ProjectDefinition.Current.LocationDco.LocationType == LocationType.TeamFoundationServer; }
        }

        /// <summary>
        /// Raises changing and changed notifications only when the value actually flips. Repeated
        /// identical availability events therefore cause no UI churn.
        /// </summary>
        public bool IsLocationAvailable
        {
            get
            {
                return this._IsLocationAvailable;
            }
            set
            {
                if (this._IsLocationAvailable == value)
                {
                    return;
                }

                OnPropertyChanging(nameof(IsLocationAvailable));
                this._IsLocationAvailable = value;
                OnPropertyChanged(nameof(IsLocationAvailable));
            }
        }

        /// <summary>
        /// Derived from SelectedCategory. Its notifications are raised by the SelectedCategory
        /// setter, not here.
        /// </summary>
        public bool IsEntityPaneVisible
        {
            get { return this.SelectedCategory != null; }
        }

        /// <summary>
        /// Each command property below is assigned once in ConfigureCommands. Its setter raises
        /// change notifications so bindings pick up the command instance created after
        /// construction.
        /// </summary>
        public DelegateCommand<CategoryTagViewItem> ClickCategoryCommand
        {
            get
            {
                return this._ClickCategoryCommand;
            }
            set
            {
                OnPropertyChanging(nameof(ClickCategoryCommand));

                if (Equals(this.ClickCategoryCommand, value))
                {
                    return;
                }

                this._ClickCategoryCommand = value;
                OnPropertyChanged(nameof(ClickCategoryCommand));
            }
        }

        public DelegateCommand CloseCategoryCommand
        {
            get
            {
                return this._CloseCategoryCommand;
            }
            set
            {
                if (Equals(this._CloseCategoryCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(CloseCategoryCommand));
                this._CloseCategoryCommand = value;
                OnPropertyChanged(nameof(CloseCategoryCommand));
            }
        }

        public DelegateCommand<IModelDefinition> DeleteModelCommand
        {
            get 
            {
                return this._DeleteModelCommand;
            }
            set
            {
                OnPropertyChanging(nameof(DeleteModelCommand));

                if (Equals(this.DeleteModelCommand, value))
                {
                    return;
                }

                this._DeleteModelCommand = value;
                OnPropertyChanged(nameof(DeleteModelCommand));
            }
        }

        public DelegateCommand<IModelDefinition> NavigateToModelCommand
        {
            get
            {
                return this._NavigateToModelCommand;
            }
            set
            {
                OnPropertyChanging(nameof(NavigateToModelCommand));

                if (Equals(this.NavigateToModelCommand, value))
                {
                    return;
                }

                this._NavigateToModelCommand = value;
                OnPropertyChanged(nameof(NavigateToModelCommand));
            }
        }

        public DelegateCommand EditLocaleCommand
        {
            get
            {
                return this._EditLocaleCommand;
            }
            set
            {
                if (Equals(this._EditLocaleCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(EditLocaleCommand));
                this._EditLocaleCommand = value;
                OnPropertyChanged(nameof(EditLocaleCommand));
            }
        }

        public DelegateCommand AddEntityCommand
        {
            get
            {
                return this._AddEntityCommand;
            }
            set
            {
                if (Equals(this._AddEntityCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(AddEntityCommand));
                this._AddEntityCommand = value;
                OnPropertyChanged(nameof(AddEntityCommand));
            }
        }

        public DelegateCommand AddQueryServiceCommand
        {
            get
            {
                return this._AddQueryServiceCommand;
            }
            set
            {
                if (Equals(this._AddQueryServiceCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(AddQueryServiceCommand));
                this._AddQueryServiceCommand = value;
                OnPropertyChanged(nameof(AddQueryServiceCommand));
            }
        }

        public DelegateCommand AddServiceReferenceCommand
        {
            get
            {
                return this._AddServiceReferenceCommand;
            }
            set
            {
                if (Equals(this._AddServiceReferenceCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(AddServiceReferenceCommand));
                this._AddServiceReferenceCommand = value;
                OnPropertyChanged(nameof(AddServiceReferenceCommand));
            }
        }

        public DelegateCommand AddDataTransferCommand
        {
            get
            {
                return this._AddDataTransferCommand;
            }
            set
            {
                if (Equals(this._AddDataTransferCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(AddDataTransferCommand));
                this._AddDataTransferCommand = value;
                OnPropertyChanged(nameof(AddDataTransferCommand));
            }
        }

        public DelegateCommand AddExternalReferenceCommand
        {
            get
            {
                return this._AddExternalReferenceCommand;
            }
            set
            {
                if (Equals(this._AddExternalReferenceCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(AddExternalReferenceCommand));
                this._AddExternalReferenceCommand = value;
                OnPropertyChanged(nameof(AddExternalReferenceCommand));
            }
        }

        public DelegateCommand<ModelType?> ChangeFilteredModelTypesCommand
        {
            get
            {
                return this._ChangeFilteredModelTypesCommand;
            }
            set
            {
                OnPropertyChanging(nameof(ChangeFilteredModelTypesCommand));

                if (Equals(this.ChangeFilteredModelTypesCommand, value))
                {
                    return;
                }

                this._ChangeFilteredModelTypesCommand = value;
                OnPropertyChanged(nameof(ChangeFilteredModelTypesCommand));
            }
        }

        public DelegateCommand AddCategoryCommand
        {
            get
            {
                return this._AddCategoryCommand;
            }
            set
            {
                if (Equals(this._AddCategoryCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(AddCategoryCommand));
                this._AddCategoryCommand = value;
                OnPropertyChanged(nameof(AddCategoryCommand));
            }
        }

        public DelegateCommand EditProjectCommand
        {
            get
            {
                return this._EditProjectCommand;
            }
            set
            {
                if (Equals(this._EditProjectCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(EditProjectCommand));
                this._EditProjectCommand = value;
                OnPropertyChanged(nameof(EditProjectCommand));
            }
        }

        public DelegateCommand AddEnumerationCommand
        {
            get
            {
                return this._AddEnumerationCommand;
            }
            set
            {
                if (Equals(this._AddEnumerationCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(AddEnumerationCommand));
                this._AddEnumerationCommand = value;
                OnPropertyChanged(nameof(AddEnumerationCommand));
            }
        }

        public DelegateCommand AddViewCommand
        {
            get
            {
                return this._AddViewCommand;
            }
            set
            {
                if (Equals(this._AddViewCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(AddViewCommand));
                this._AddViewCommand = value;
                OnPropertyChanged(nameof(AddViewCommand));
            }
        }

        public DelegateCommand AddViewResourceCommand
        {
            get
            {
                return this._AddViewResourceCommand;
            }
            set
            {
                if (Equals(this._AddViewResourceCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(AddViewResourceCommand));
                this._AddViewResourceCommand = value;
                OnPropertyChanged(nameof(AddViewResourceCommand));
            }
        }

        /// <summary>
        /// Exposed as ICommand rather than DelegateCommand. ConfigureCommands still assigns a
        /// DelegateCommand to it.
        /// </summary>
        public ICommand AddElementPackCommand
        {
            get
            {
                return this._AddElementPackCommand;
            }
            set
            {
                if (Equals(this._AddElementPackCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(AddElementPackCommand));
                this._AddElementPackCommand = value;
                OnPropertyChanged(nameof(AddElementPackCommand));
            }
        }

        /// <summary>
        /// Maps the current filter to the matching count label, so the header shows e.g. "Views
        /// (4)" while the View filter is active. ServiceReference covers the REST, SOAP and gRPC
        /// kinds together.
        /// </summary>
        public string SelectedModelTypeDescription
        {
            get
            {
                switch (this.FilteredModelType)
                {
                    case ModelType.Entity:
                        return this.EntityModelCountDescription;
                    case ModelType.ViewElementPack:
                        return this.ElementPackModelCountDescription;
                    case ModelType.View:
                        return this.ViewModelCountDescription;
                    case ModelType.QueryService:
                        return this.QueryServiceModelCountDescription;
                    case ModelType.ExternalReference:
                        return this.ExternalReferenceModelCountDescription;
                    case ModelType.ServiceReference:
                        return this.ServiceReferenceModelCountDescription;
                    case ModelType.DataTransfer:
                        return this.DataTransferModelCountDescription;

                    // Reached for any ModelType value without a case above. The REST, SOAP and
                    // gRPC values can't land here, since the setter stores ServiceReference
                    // instead of them.
                    default:
                        return "Error, Invalid Model Type Selected.";
                }
            }
        }

        /// <summary>
        /// Each count property queries TagAggregationService anew through GetCategoryModels and
        /// counts every model type in the category, not just the filtered one. With no selected
        /// category the list is empty and this yields "Entities (0)".
        /// </summary>
        public string EntityModelCountDescription
        {
            get
            {
                var entityCount = this.GetCategoryModels().Count(model => model.ModelType == ModelType.Entity);

                return "Entities (" + entityCount.ToString() + ")";
            }
        }

        public string ElementPackModelCountDescription
        {
            get
            {
                var elementPackCount = this.GetCategoryModels().Count(model => model.ModelType == ModelType.ViewElementPack);

                return "Element Packs (" + elementPackCount.ToString() + ")";
            }
        }

        public string ViewModelCountDescription
        {
            get
            {
                var viewCount = this.GetCategoryModels().Count(model => model.ModelType == ModelType.View);

                return "Views (" + viewCount.ToString() + ")";
            }
        }

        public string QueryServiceModelCountDescription
        {
            get
            {
                var queryServiceCount = this.GetCategoryModels().Count(model => model.ModelType == ModelType.QueryService);

                return "Query Services (" + queryServiceCount.ToString() + ")";
            }
        }

        /// <summary>
        /// The label says "Data Contracts" although the count is of DataTransfer models.
        /// </summary>
        public string DataTransferModelCountDescription
        {
            get
            {
                var dataContractCount =
                    this.GetCategoryModels().Count(model => model.ModelType == ModelType.DataTransfer);

                return "Data Contracts (" + dataContractCount.ToString() + ")";
            }
        }

        public string ServiceReferenceModelCountDescription
        {
            get
            {
                // Sums the three concrete reference kinds into one figure. For example, 2 REST, 1
                // SOAP and 0 gRPC references give "Web Services (3)".
                var serviceCount = this.GetCategoryModels().Count(model => model.ModelType == ModelType.RestServiceReference 
                                                                                     || model.ModelType == ModelType.SoapServiceReference
                                                                                     || model.ModelType == ModelType.GrpcServiceReference);

                return "Web Services (" + serviceCount.ToString() + ")";
            }
        }

        public string ExternalReferenceModelCountDescription
        {
            get
            {
                var externalReferenceCount = this.GetCategoryModels().Count(model => model.ModelType == ModelType.ExternalReference);

                return "External References (" + externalReferenceCount.ToString() + ")";
            }
        }

        /// <summary>
        /// Only this setter writes _FilteredModelType. It does not refill the model list; callers
        /// such as ChangeFilteredModelTypesAction call RefreshCategoryModelDefinitions afterwards.
        /// </summary>
        public ModelType FilteredModelType
        {
            get
            {
                return this._FilteredModelType;
            }
            set
            {
                // Compares the raw incoming value. Assigning RestServiceReference while
                // ServiceReference is stored passes this check and re-raises the notifications,
                // even though the stored value stays the same.
                if (this._FilteredModelType == value)
                {
                    return;
                }

                // Folds the three concrete reference kinds into ServiceReference. The filter, the
                // description switch and RefreshCategoryModelDefinitions then handle them as one
                // group.
                if (value == ModelType.RestServiceReference || value == ModelType.SoapServiceReference || value == ModelType.GrpcServiceReference)
                {
                    this.OnPropertyChanging(nameof(SelectedModelTypeDescription));
                    this.OnPropertyChanging(nameof(FilteredModelType));

                    this._FilteredModelType = ModelType.ServiceReference;

                    this.OnPropertyChanged(nameof(SelectedModelTypeDescription));
                    this.OnPropertyChanged(nameof(FilteredModelType));

                    return;
                }

                // SelectedModelTypeDescription depends on this value, so it is notified around the
                // same assignment.
                this.OnPropertyChanging(nameof(SelectedModelTypeDescription));
                this.OnPropertyChanging(nameof(FilteredModelType));

                this._FilteredModelType = value;

                this.OnPropertyChanged(nameof(SelectedModelTypeDescription));
                this.OnPropertyChanged(nameof(FilteredModelType));
            }
        }

        /// <summary>
        /// Lazily creates the collection on first read. RefreshCategoryList relies on this before
        /// it reads _CategoryTags directly.
        /// </summary>
        public ObservableCollection<CategoryTagViewItem> CategoryTags
        {
            get { return this._CategoryTags ?? (this._CategoryTags = new ObservableCollection<CategoryTagViewItem>()); }
        }

        /// <summary>
        /// Changing the selection invalidates every property computed from it. The setter therefore
        /// raises changing for all of them before the assignment and changed for all of them after,
        /// in matching order.
        /// </summary>
        public CategoryTagViewItem SelectedCategory
        {
            get
            {
                return this._SelectedCategory;
            }
            set
            {
                // Equal values return early with no notifications. SelectCategoryTag with
                // deselect=true nulls the selection first, so re-selecting an equal item still
                // notifies.
                if (Equals(this._SelectedCategory, value))
                {
                    return;
                }

                // These names are the properties whose getters read SelectedCategory or
                // SelectedCategoryModelDefinitions. A new derived property of that kind must be
                // added to both lists.
                OnPropertyChanging(nameof(IsEntityPaneVisible));
                OnPropertyChanging(nameof(EntityModelCountDescription));
                OnPropertyChanging(nameof(SelectedModelTypeDescription));
                OnPropertyChanging(nameof(ElementPackModelCountDescription));
                OnPropertyChanging(nameof(ViewModelCountDescription));
                OnPropertyChanging(nameof(QueryServiceModelCountDescription));
                OnPropertyChanging(nameof(DataTransferModelCountDescription));
                OnPropertyChanging(nameof(ServiceReferenceModelCountDescription));
                OnPropertyChanging(nameof(ExternalReferenceModelCountDescription));
                OnPropertyChanging(nameof(SelectedCategoryModelDefinitions));
                OnPropertyChanging(nameof(CanAddEntities));
                OnPropertyChanging(nameof(CanAddEnumerations));
                OnPropertyChanging(nameof(CanAddViews));
                OnPropertyChanging(nameof(CanAddViewElementPacks));
                OnPropertyChanging(nameof(CanEditLocales));
                OnPropertyChanging(nameof(CanEditResources));
                OnPropertyChanging(nameof(CanAddQueryService));
                OnPropertyChanging(nameof(CanAddServices));

                // SelectedCategory itself is announced last in each group, after its dependents.
                OnPropertyChanging(nameof(SelectedCategory));
                this._SelectedCategory = value;
                OnPropertyChanged(nameof(IsEntityPaneVisible));
                OnPropertyChanged(nameof(EntityModelCountDescription));
                OnPropertyChanged(nameof(SelectedModelTypeDescription));
                OnPropertyChanged(nameof(ElementPackModelCountDescription));
                OnPropertyChanged(nameof(ViewModelCountDescription));
                OnPropertyChanged(nameof(QueryServiceModelCountDescription));
                OnPropertyChanged(nameof(DataTransferModelCountDescription));
                OnPropertyChanged(nameof(ServiceReferenceModelCountDescription));
                OnPropertyChanged(nameof(ExternalReferenceModelCountDescription));
                OnPropertyChanged(nameof(SelectedCategoryModelDefinitions));
                OnPropertyChanged(nameof(CanAddEntities));
                OnPropertyChanged(nameof(CanAddEnumerations));
                OnPropertyChanged(nameof(CanAddViews));
                OnPropertyChanged(nameof(CanAddViewElementPacks));
                OnPropertyChanged(nameof(CanEditLocales));
                OnPropertyChanged(nameof(CanEditResources));
                OnPropertyChanged(nameof(CanAddQueryService));
                OnPropertyChanged(nameof(CanAddServices));
                OnPropertyChanged(nameof(SelectedCategory));
            }
        }

        /// <summary>
        /// With a category selected, returns the shared filtered list. Without one, it returns a
        /// new empty collection on each read. As a result, every Any() check below sees an empty
        /// list when nothing is selected.
        /// </summary>
        public ObservableCollection<IModelDefinition> SelectedCategoryModelDefinitions
        {
            get
            {
                return this.SelectedCategory != null ? this._CategorizedModelDefinitions : new ObservableCollection<IModelDefinition>();
            }
        }

        /// <summary>
        /// Entities may be added unless the filtered list contains a view or element pack, checked
        /// with HasAnyMatch against those two types. With no category or an empty list there are no
        /// such models, so this is true.
        /// </summary>
        public bool CanAddEntities
        {
            get
            {
                return !this.SelectedCategoryModelDefinitions.Any(modelDefinition => modelDefinition.ModelType.HasAnyMatch(ModelType.View, ModelType.ViewElementPack));
            }
        }

        /// <summary>
        /// Plain string equality, so the category must be named exactly "Query", case included.
        /// </summary>
        public bool CanAddQueryService
        {
            get
            {
                return this.SelectedCategory != null && SelectedCategory.Name == "Query";
            }
        }

        /// <summary>
        /// Likewise true only for a category named exactly "Service".
        /// </summary>
        public bool CanAddServices
        {
            get
            {
                return this.SelectedCategory != null && SelectedCategory.Name == "Service";
            }
        }

        /// <summary>
        /// Enumerations follow the same rule as entities.
        /// </summary>
        public bool CanAddEnumerations
        {
            get
            {
                return this.CanAddEntities;
            }
        }

        public bool CanAddViews
        {
            get
            {
                // False for the "Service" and "Query" categories. Otherwise true when the filtered
                // list is empty or holds a view or element pack. Example: a category "Screens"
                // filtered on View with two views gives true, while filtered on Entity with three
                // entities it gives false.
                return !this.CanAddServices && !CanAddQueryService && (!this.SelectedCategoryModelDefinitions.Any() || this.SelectedCategoryModelDefinitions.Any(modelDefinition => modelDefinition.ModelType.HasAnyMatch(ModelType.View, ModelType.ViewElementPack)));
            }
        }

        public bool CanAddViewElementPacks
        {
            get
            {
                return this.CanAddViews;
            }
        }

        /// <summary>
        /// Needs a non-empty filtered list plus the view rule. Since CanAddViewElementPacks equals
        /// CanAddViews, this is true when the list holds models and CanAddViews is true, so with no
        /// category it is always false.
        /// </summary>
        public bool CanEditLocales
        {
            get
            {
                return this.SelectedCategoryModelDefinitions.Any() && (this.CanAddViews || this.CanAddViewElementPacks);
            }
        }

        /// <summary>
        /// Uses exactly the same condition as CanEditLocales.
        /// </summary>
        public bool CanEditResources
        {
            get
            {
                return this.SelectedCategoryModelDefinitions.Any() && (this.CanAddViews || this.CanAddViewElementPacks);
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The order matters for what the first bind sees. The category tags load without touching
        /// the selection, the model list is created before anything can select a tag, and the
        /// filter starts on Entity.
        /// </summary>
        public ImplementationHomeViewModel(IImplementationHomeView view) : base(view)
        {
            IsLocationAvailable = true;
            // Calls RefreshCategoryList(false), which fills CategoryTags and returns before its
            // selection-restoring step.
            PopulateImplementationCategoryTags();
            _CategorizedModelDefinitions = new ObservableCollection<IModelDefinition>();
            // Goes through the setter, so the notifications fire only if the field's default value
            // differs from Entity.
            FilteredModelType = ModelType.Entity;

            // Each subscription is paired with its unsubscribe through AutoCleanupAction, so the
            // handlers are registered together with their removal.
            AutoCleanupAction(() => ProjectReloadEndEvent.SubscribeUsing(OnProjectReloadEnd), ProjectReloadEndEvent.UnsubscribeFrom);
            // The filter drops version-control events that cause a project reload, so those don't
            // trigger a refresh here. The reload case is refreshed through the
            // ProjectReloadEndEvent subscription above.
            AutoCleanupAction(() => LibraryVersionControlEvent.SubscribeUsing(OnLibraryVersionControlEvent, data => !data.CausesProjectReload), LibraryVersionControlEvent.UnsubscribeFrom);
            AutoCleanupAction(() => LocationAvailabilityChangeEvent.SubscribeUsing(OnLocationAvailabilityChanged), LocationAvailabilityChangeEvent.UnsubscribeFrom);
        }

        #endregion

        #region Method Definitions

        /// <summary>
        /// Creates every command and binds it to its action. DeleteModelCommand is the only one
        /// given a can-execute predicate; the others can always execute.
        /// </summary>
        protected override void ConfigureCommands()
        {
            ClickCategoryCommand = new DelegateCommand<CategoryTagViewItem>(ClickCategoryAction);
            CloseCategoryCommand = new DelegateCommand(CloseCategoryAction);
            NavigateToModelCommand = new DelegateCommand<IModelDefinition>(ModelNavigationAction);
            AddCategoryCommand = new DelegateCommand(AddCategoryAction);
            AddEntityCommand = new DelegateCommand(AddEntityAction);
            AddQueryServiceCommand = new DelegateCommand(AddQueryServiceAction);
            EditProjectCommand = new DelegateCommand(EditProjectAction);
            AddEnumerationCommand = new DelegateCommand(AddEnumerationAction);
            AddViewCommand = new DelegateCommand(AddViewAction);
            AddViewResourceCommand = new DelegateCommand(AddViewResourceAction);
            EditLocaleCommand = new DelegateCommand(EditLocaleAction);
            AddElementPackCommand = new DelegateCommand(AddElementPackAction);
            // CanDeleteModelAction decides per model whether the delete command is enabled for
            // that item.
            DeleteModelCommand = new DelegateCommand<IModelDefinition>(DeleteModelAction, CanDeleteModelAction);
            ChangeFilteredModelTypesCommand = new DelegateCommand<ModelType?>(ChangeFilteredModelTypesAction);
            AddExternalReferenceCommand = new DelegateCommand(AddExternalReferenceAction);
            AddServiceReferenceCommand = new DelegateCommand(AddServiceReferenceAction);
            AddDataTransferCommand = new DelegateCommand(AddDataTransferAction);
        }

        /// <summary>
        /// Refreshes while keeping the current selection by name, so returning to the home screen
        /// shows the latest tags and models for the same category.
        /// </summary>
        protected override void OnNavigatedTo(Prism.Regions.NavigationContext navigationContext)
        {
            RefreshCategoryList(true);
        }

        #region Action Methods

        /// <summary>
        /// Opens the model's own editor through ModelNavigationService, passing this screen's
        /// OperatingContext.
        /// </summary>
        private void ModelNavigationAction(IModelDefinition model)
        {
            ModelNavigationService.Current.Navigate(model, OperatingContext);
        }

        /// <summary>
        /// A click selects without first nulling the selection. Clicking the open category again
        /// still resets the filter to Entity and refills the list inside SelectCategoryTag.
        /// </summary>
        private void ClickCategoryAction(CategoryTagViewItem categoryTag)
        {
            SelectCategoryTag(categoryTag, false);
        }

        private void OnLibraryVersionControlEvent(LibraryVersionControlEventData data)
        {
            // Queues the refresh on the application dispatcher instead of running it inline.
            // CategoryTags and the model list are ObservableCollections watched by the WPF view,
            // and their changes belong on the dispatcher thread.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => RefreshCategoryList(true)));
        }

        /// <summary>
        /// Hooked to a category editor's ChangesCommitted by AddCategoryStart. After a save, the
        /// tag list is rebuilt and the saved category is opened.
        /// </summary>
        private void OnModelSaved(object sender, DataEditorEventArgs e)
        {
            // Only category editors are handled; any other sender is ignored.
            if (!(sender is CategoryEditorViewModel categoryEditor))
            {
                return;
            }

            // The rebuilt list holds new CategoryTagViewItem objects, so the lookup below matches
            // by name rather than by reference.
            RefreshCategoryList(true);

            // If no tag carries the saved category's name, nothing is selected and the current
            // selection state is left as RefreshCategoryList set it.
            var categoryTagViewItem = CategoryTags.FirstOrDefault(tag => tag.Name == categoryEditor.CategoryName);
            if (categoryTagViewItem != null)
            {
                SelectCategoryTag(categoryTagViewItem, false);
            }
        }

        /// <summary>
        /// Online and Upgradeable count as available; any other availability value sets the flag to
        /// false.
        /// </summary>
        private void OnLocationAvailabilityChanged(LocationAvailabilityChangeEventData data)
        {
            IsLocationAvailable = data.Availability == LocationAvailability.Online ||
                                  data.Availability == LocationAvailability.Upgradeable;
        }

        /// <summary>
        /// A reloaded project has new definitions, so the tags are rebuilt and the open category is
        /// re-found by name.
        /// </summary>
        private void OnProjectReloadEnd(ProjectReloadEndEventData data)
        {
            RefreshCategoryList(true);
        }

        /// <summary>
        /// Assigned as PostRefactoringAction on the delete modals. The identifier is not used;
        /// every completion triggers the same full refresh with the selection kept.
        /// </summary>
        private void OnRefactoringCompleted(Identifier identifier)
        {
            RefreshCategoryList(true);
        }

        #region Delete Model

        /// <summary>
        /// Three conditions must all hold: the model type permits removal, the model is not a
        /// missing placeholder, and CanDeleteModel accepts it.
        /// </summary>
        private bool CanDeleteModelAction(IModelDefinition model)
        {
            return model.ModelType.IsModelRemovalAllowed() && !model.IsMissingModel && CanDeleteModel(model);
        }

        /// <summary>
        /// Dispatches on ModelType to the matching refactoring. Each branch casts with "as", so a
        /// model whose type flag disagrees with its interface reaches the helper as null and the
        /// helper returns without doing anything.
        /// </summary>
        private void DeleteModelAction(IModelDefinition model)
        {
            switch (model.ModelType)
            {
                case ModelType.View:
                    RemoveViewRefactoring(model as IViewDefinition);
                    break;
                case ModelType.ViewElementPack:
                    RemoveElementPackRefactoring(model as IViewElementPackDefinition);
                    break;
                case ModelType.Entity:
                    RemoveEntityRefactoring(model as IEntityDefinition);
                    break;
                case ModelType.QueryService:
                    RemoveQueryServiceRefactoring(model as MiriRa.QueryService.IQueryServiceDefinition);
                    break;
                case ModelType.ExternalReference:
                    RemoveExternalReferenceRefactoring(model as MiriRa.ExternalService.IExternalReferenceDefinition);
                    break;
                case ModelType.RestServiceReference:
                    RemoveRestReferenceRefactoring(model as IRestServiceReferenceDefinition);
                    break;
                case ModelType.GrpcServiceReference:
                    RemoveGrpcReferenceRefactoring(model as IGrpcServiceReferenceDefinition);
                    break;
                case ModelType.SoapServiceReference:
                    RemoveSoapReferenceRefactoring(model as ISoapServiceReferenceDefinition);
                    break;
                case ModelType.DataTransfer:
                    RemoveDataTransferRefactoring(model as IDataTransferDefinition);
                    break;
                // Types with no removal refactoring here are ignored silently.
                default:
                    return;
            }
        }

        /// <summary>
        /// Every Remove*Refactoring method follows one pattern. It builds a single refactoring
        /// task, opens the modal apply-refactoring window, and configures its view model with the
        /// task, the completion callback and the model being removed.
        /// </summary>
        private void RemoveViewRefactoring(IViewDefinition viewDefinition)
        {
            if (viewDefinition == null)
            {
                return;
            }

            // Created once, outside the navigation callback. Every call of RefreshTargetsAction
            // therefore wraps this same task instance in a new one-item request list.
            var task = new RemoveViewRefactoringTask(viewDefinition);

            NavigationService.Current.NavigateTo(RegionNames.ViewBoundModalWindow, (IApplyRefactoringViewModel viewModel) =>
            {
                // The modal asks for its targets through this delegate. It always yields exactly
                // one request, bound to this screen's OperatingContext.
                viewModel.RefreshTargetsAction =
                    () => new ObservableCollection<Renravel.UI.Common.UserControls.Refactoring.IRefactoringRequest>
                    {
                        new Renravel.UI.Common.UserControls.Refactoring.RefactoringRequest(task, OperatingContext)
                    };
                // After the refactoring runs, the category list is rebuilt and the selection
                // restored by name, so the removed model drops out of the list.
                viewModel.PostRefactoringAction = OnRefactoringCompleted;
                viewModel.RefactoringSource = viewDefinition;
            });
        }

        private void RemoveElementPackRefactoring(IViewElementPackDefinition elementPackDefinition)
        {
            if (elementPackDefinition == null)
            {
                return;
            }

            var task = new RemoveElementPackRefactoringTask(elementPackDefinition);

            NavigationService.Current.NavigateTo(RegionNames.ViewBoundModalWindow, (IApplyRefactoringViewModel viewModel) =>
            {
                viewModel.RefreshTargetsAction =
                    () => new ObservableCollection<Renravel.UI.Common.UserControls.Refactoring.IRefactoringRequest>
                    {
                        new Renravel.UI.Common.UserControls.Refactoring.RefactoringRequest(task, OperatingContext)
                    };
                viewModel.PostRefactoringAction = OnRefactoringCompleted;
                viewModel.RefactoringSource = elementPackDefinition;
            });
        }

        /// <summary>
        /// Unlike the view, element pack and service removals, entity removal also marks the
        /// project dirty and refreshes the primary workspace after completion.
        /// </summary>
        private void RemoveEntityRefactoring(IEntityDefinition entityDefinition)
        {
            if (entityDefinition == null)
            {
                return;
            }

            var task = new RemoveEntityRefactoringTask(entityDefinition);

            NavigationService.Current.NavigateTo(RegionNames.ViewBoundModalWindow, (IApplyRefactoringViewModel viewModel) =>
            {
                viewModel.RefreshTargetsAction =
                    () => new ObservableCollection<Renravel.UI.Common.UserControls.Refactoring.IRefactoringRequest>
                    {
                        new Renravel.UI.Common.UserControls.Refactoring.RefactoringRequest(task, OperatingContext)
                    };
                // The steps run under a wait cursor in this order: mark the project dirty, refresh
                // the primary workspace region, then rebuild the category list. The cursor is
                // released by the using block even if a step throws.
                viewModel.PostRefactoringAction = identifier =>
                {
                    using (WaitCursor.StartWait())
                    {
                        DirtyFlag.Current.MarkAsDirty();
                        RegionService.Current.Refresh(RegionNames.PrimaryWorkSpace);
                        OnRefactoringCompleted(identifier);
                    }
                };
                viewModel.RefactoringSource = entityDefinition;
            });
        }

        /// <summary>
        /// Completion is handled the same way as entity removal: dirty flag, workspace refresh,
        /// then category refresh.
        /// </summary>
        private void RemoveDataTransferRefactoring(IDataTransferDefinition dataTransferDefinition)
        {
            if (dataTransferDefinition == null)
            {
                return;
            }

            var task = new RemoveDataTransferRefactoringTask(dataTransferDefinition);

            NavigationService.Current.NavigateTo(RegionNames.ViewBoundModalWindow, (IApplyRefactoringViewModel viewModel) =>
            {
                viewModel.RefreshTargetsAction =
                    () => new ObservableCollection<Renravel.UI.Common.UserControls.Refactoring.IRefactoringRequest>
                    {
                        new Renravel.UI.Common.UserControls.Refactoring.RefactoringRequest(task, OperatingContext)
                    };
                viewModel.PostRefactoringAction = identifier =>
                {
                    using (WaitCursor.StartWait())
                    {
                        DirtyFlag.Current.MarkAsDirty();
                        RegionService.Current.Refresh(RegionNames.PrimaryWorkSpace);
                        OnRefactoringCompleted(identifier);
                    }
                };
                viewModel.RefactoringSource = dataTransferDefinition;
            });
        }

        /// <summary>
        /// Query service removal uses the plain completion callback, without marking dirty or
        /// refreshing the workspace.
        /// </summary>
        private void RemoveQueryServiceRefactoring(MiriRa.QueryService.IQueryServiceDefinition serviceDefinition)
        {
            if (serviceDefinition == null)
            {
                return;
            }

            var task = new RemoveQueryServiceRefactoringTask(serviceDefinition);

            NavigationService.Current.NavigateTo(RegionNames.ViewBoundModalWindow, (IApplyRefactoringViewModel viewModel) =>
            {
                viewModel.RefreshTargetsAction =
                    () => new ObservableCollection<Renravel.UI.Common.UserControls.Refactoring.IRefactoringRequest>
                    {
                        new Renravel.UI.Common.UserControls.Refactoring.RefactoringRequest(task, OperatingContext)
                    };
                viewModel.PostRefactoringAction = OnRefactoringCompleted;
                viewModel.RefactoringSource = serviceDefinition;
            });
        }

        private void RemoveExternalReferenceRefactoring(MiriRa.ExternalService.IExternalReferenceDefinition serviceDefinition)
        {
            if (serviceDefinition == null)
            {
                return;
            }

            var task = new RemoveExternalReferenceRefactoringTask(serviceDefinition);

            NavigationService.Current.NavigateTo(RegionNames.ViewBoundModalWindow, (IApplyRefactoringViewModel viewModel) =>
            {
                viewModel.RefreshTargetsAction =
                    () => new ObservableCollection<Renravel.UI.Common.UserControls.Refactoring.IRefactoringRequest>
                    {
                        new Renravel.UI.Common.UserControls.Refactoring.RefactoringRequest(task, OperatingContext)
                    };
                viewModel.PostRefactoringAction = OnRefactoringCompleted;
                viewModel.RefactoringSource = serviceDefinition;
            });
        }
        /// <summary>
        /// The REST, gRPC and SOAP removals all build a RemoveServiceReferenceRefactoringTask and
        /// differ only in the definition interface they receive.
        /// </summary>
        private void RemoveRestReferenceRefactoring(IRestServiceReferenceDefinition restServiceDefinition)
        {
            if (restServiceDefinition == null)
            {
                return;
            }

            var task = new RemoveServiceReferenceRefactoringTask(restServiceDefinition);

            NavigationService.Current.NavigateTo(RegionNames.ViewBoundModalWindow, (IApplyRefactoringViewModel viewModel) =>
            {
                viewModel.RefreshTargetsAction =
                    () => new ObservableCollection<Renravel.UI.Common.UserControls.Refactoring.IRefactoringRequest>
                    {
                        new Renravel.UI.Common.UserControls.Refactoring.RefactoringRequest(task, OperatingContext)
                    };
                viewModel.PostRefactoringAction = OnRefactoringCompleted;
                viewModel.RefactoringSource = restServiceDefinition;
            });
        }
        private void RemoveGrpcReferenceRefactoring(IGrpcServiceReferenceDefinition grpcServiceDefinition)
        {
            if (grpcServiceDefinition == null)
            {
                return;
            }

            var task = new RemoveServiceReferenceRefactoringTask(grpcServiceDefinition);

            NavigationService.Current.NavigateTo(RegionNames.ViewBoundModalWindow, (IApplyRefactoringViewModel viewModel) =>
            {
                viewModel.RefreshTargetsAction =
                    () => new ObservableCollection<Renravel.UI.Common.UserControls.Refactoring.IRefactoringRequest>
                    {
                        new Renravel.UI.Common.UserControls.Refactoring.RefactoringRequest(task, OperatingContext)
                    };
                viewModel.PostRefactoringAction = OnRefactoringCompleted;
                viewModel.RefactoringSource = grpcServiceDefinition;
            });
        }
        private void RemoveSoapReferenceRefactoring(ISoapServiceReferenceDefinition soapServiceDefinition)
        {
            if (soapServiceDefinition == null)
            {
                return;
            }

            var task = new RemoveServiceReferenceRefactoringTask(soapServiceDefinition);

            NavigationService.Current.NavigateTo(RegionNames.ViewBoundModalWindow, (IApplyRefactoringViewModel viewModel) =>
            {
                viewModel.RefreshTargetsAction =
                    () => new ObservableCollection<Renravel.UI.Common.UserControls.Refactoring.IRefactoringRequest>
                    {
                        new Renravel.UI.Common.UserControls.Refactoring.RefactoringRequest(task, OperatingContext)
                    };
                viewModel.PostRefactoringAction = OnRefactoringCompleted;
                viewModel.RefactoringSource = soapServiceDefinition;
            });
        }

        /// <summary>
        /// Extended entity and element pack definitions can't be deleted here. Other models are
        /// deletable only when their library equals the project's implementation library, so models
        /// from any other library stay read-only.
        /// </summary>
        private bool CanDeleteModel(IModelDefinition model)
        {
            return !(model is IExtendedEntityDefinition) && !(model is IExtendedViewElementPackDefinition) && Equals(model.LibraryDefinition, ProjectDefinition.ImplementationLibrary);
        }        

        #endregion

        #region Add/Edit Models/Locales

        /// <summary>
        /// When no category is open, the new element pack goes to the category named "View". The
        /// editor opens in the primary workspace rather than a dialog.
        /// </summary>
        private void AddElementPackAction()
        {
            var context = new ViewEditorNavigationParameters(ProjectDefinition.ImplementationLibrary.Id)
            {
                CategoryName = SelectedCategory != null ? SelectedCategory.Name : "View"
            };

            NavigationService.Current.NavigateTo<ViewEditorNavigationParameters, IViewElementPackEditorViewModel>(RegionNames.PrimaryWorkSpace, context);
        }

        /// <summary>
        /// Opens the resource editor dialog with no parameters; the selected category is not
        /// passed.
        /// </summary>
        private void AddViewResourceAction()
        {
            NavigationService.Current.NavigateTo<IResourceEditorViewModel>(RegionNames.DialogRegion);
        }

        /// <summary>
        /// Uses the same "View" default category and primary workspace as AddElementPackAction.
        /// </summary>
        private void AddViewAction()
        {
            var context = new ViewEditorNavigationParameters(ProjectDefinition.ImplementationLibrary.Id)
            {
                CategoryName = SelectedCategory != null ? SelectedCategory.Name : "View"
            };

            NavigationService.Current.NavigateTo<ViewEditorNavigationParameters, IViewEditorViewModel>(RegionNames.PrimaryWorkSpace, context);
        }

        /// <summary>
        /// The localization editor is scoped to the implementation library only, not to the
        /// selected category.
        /// </summary>
        private void EditLocaleAction()
        {
            NavigationService.Current.NavigateTo<LocalizationEditorNavigationParameters, ILocalizationEditorViewModel>(RegionNames.DialogRegion,
                new LocalizationEditorNavigationParameters(ProjectDefinition.ImplementationLibrary.Id));
        }

        /// <summary>
        /// Expects a category to be selected, since SelectedCategory is dereferenced before it is
        /// cleared. Setting it to null raises all dependent notifications, which hides the entity
        /// pane.
        /// </summary>
        private void CloseCategoryAction()
        {
            SelectedCategory.IsSelected = false;
            SelectedCategory = null;
        }

        /// <summary>
        /// Asks the editability assistant first. An editable project opens the project editor in
        /// Modify mode; otherwise an information dialog shows the status's error message and
        /// description.
        /// </summary>
        private void EditProjectAction()
        {
            var status = ProjectEditabilityStatusAssistant.GenerateFrom(ProjectDefinition);
            if (status.IsProjectEditable)
            {
                NavigationService.Current.NavigateTo<ProjectEditorNavigationParameters, IProjectEditorViewModel>(RegionNames.PrimaryWorkSpace, new ProjectEditorNavigationParameters(ProjectEditorMode.Modify));
            }
            else
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.Information, status.ErrorMessage, status.ErrorDescription);
            }
        }

        /// <summary>
        /// The entity creator opens as a dialog. With no category open, the category name is an
        /// empty string rather than null.
        /// </summary>
        private void AddEntityAction()
        {
            var library = ProjectDefinition.ImplementationLibrary;
            // Guard.Null is handed the library before its Id is read. The add actions for query
            // services, external references, service references and data transfers share this same
            // preamble.
            Guard.Null(library, "Implementation library not found.");
            var libraryId= library.Id;

            NavigationService.Current.NavigateTo<EntityCreatorNavigationParameters, IEntityCreatorViewModel>(RegionNames.DialogRegion,
                new EntityCreatorNavigationParameters(libraryId, null)
                {
                    CategoryName = SelectedCategory != null ? SelectedCategory.Name : string.Empty
                });
        }

        /// <summary>
        /// Query services open in the primary workspace, like views, rather than in the dialog
        /// region.
        /// </summary>
        private void AddQueryServiceAction()
        {
            var library = ProjectDefinition.ImplementationLibrary;
            Guard.Null(library, "Implementation library not found.");
            var libraryId = library.Id;

            NavigationService.Current.NavigateTo<QueryServiceEditorNavigationParameters, IQueryServiceEditorViewModel>(
                RegionNames.PrimaryWorkSpace,
                new QueryServiceEditorNavigationParameters(libraryId)
                {
                    CategoryName = SelectedCategory != null ? SelectedCategory.Name : string.Empty
                });
        }

        /// <summary>
        /// External references also open in the primary workspace. The second constructor argument
        /// is an empty string.
        /// </summary>
        private void AddExternalReferenceAction()
        {
            var library = ProjectDefinition.ImplementationLibrary;
            Guard.Null(library, "Implementation library not found.");
            var libraryId = library.Id;

            NavigationService.Current.NavigateTo<ExternalReferenceEditorNavigationParameters, IExternalReferenceEditorViewModel>(
                RegionNames.PrimaryWorkSpace,
                new ExternalReferenceEditorNavigationParameters(libraryId, string.Empty)
                {
                    CategoryName = SelectedCategory != null ? SelectedCategory.Name : string.Empty
                });
        }
        /// <summary>
        /// Service references open in the dialog region with the selected category name, or an
        /// empty string when none is selected.
        /// </summary>
        private void AddServiceReferenceAction()
        {
            var library = ProjectDefinition.ImplementationLibrary;
            Guard.Null(library, "Implementation library not found.");
            var libraryId = library.Id;

            NavigationService.Current.NavigateTo<ServiceReferenceCreatorNavigationParameters, IServiceReferenceCreatorViewModel>(
                RegionNames.DialogRegion,
                new ServiceReferenceCreatorNavigationParameters(libraryId)
                {
                    CategoryName = SelectedCategory != null ? SelectedCategory.Name : string.Empty
                });
        }
        /// <summary>
        /// Data transfer creation mirrors AddServiceReferenceAction, using the data transfer
        /// creator instead.
        /// </summary>
        private void AddDataTransferAction()
        {
            var library = ProjectDefinition.ImplementationLibrary;
            Guard.Null(library, "Implementation library not found.");
            var libraryId = library.Id;

            NavigationService.Current.NavigateTo<DataTransferCreatorNavigationParameters, IDataTransferCreatorViewModel>(
                RegionNames.DialogRegion,
                new DataTransferCreatorNavigationParameters(libraryId)
                {
                    CategoryName = SelectedCategory != null ? SelectedCategory.Name : string.Empty
                });
        }
        /// <summary>
        /// Uses the same entity creator as AddEntityAction. The only differences are the extra true
        /// argument and the Guard.State call used here in place of Guard.Null.
        /// </summary>
        private void AddEnumerationAction()
        {
            var library = ProjectDefinition.ImplementationLibrary;
            Guard.State(library == null, "Implementation library not found.");
            var libraryId = library.Id;

            NavigationService.Current.NavigateTo<EntityCreatorNavigationParameters, IEntityCreatorViewModel>(
                RegionNames.DialogRegion,
                new EntityCreatorNavigationParameters(libraryId, null, true)
                {
                    CategoryName = SelectedCategory != null ? SelectedCategory.Name : string.Empty
                });
        }

        #endregion

        #region Add Category

        /// <summary>
        /// Opens the category editor dialog and hands its view model to AddCategoryStart once it is
        /// created.
        /// </summary>
        private void AddCategoryAction()
        {
            NavigationService.Current.NavigateTo<ICategoryEditorViewModel>(RegionNames.DialogRegion, AddCategoryStart);
        }

        /// <summary>
        /// Subscribes OnModelSaved to the editor's commit event, so a saved category is refreshed
        /// and opened here.
        /// </summary>
        private void AddCategoryStart(ICategoryEditorViewModel viewModel)
        {
            // Holding the handler in one local keeps the same delegate instance for the add and
            // the remove below.
            EventHandler<DataEditorEventArgs> action = OnModelSaved;
            // The unsubscribe is registered with AutoCleanupAction, so the handler does not
            // outlive this view model's cleanup.
            AutoCleanupAction(() => viewModel.ChangesCommitted += action, () => viewModel.ChangesCommitted -= action);
        }

        #endregion

        #endregion

        #region External Methods

        /// <summary>
        /// Initial load of the tag list, called from the constructor. It does not try to restore a
        /// selection.
        /// </summary>
        private void PopulateImplementationCategoryTags()
        {
            this.RefreshCategoryList(false);
        }

        /// <summary>
        /// Rebuilds the tag list from TagAggregationService, sorted by tag name. With
        /// preserveSelection, it re-finds the previously open category by name among the new items
        /// and reopens it, or clears the selection if that name no longer exists.
        /// </summary>
        private void RefreshCategoryList(bool preserveSelection)
        {
            // Cleared and refilled in place rather than replaced, so the collection bound to the
            // view stays the same object.
            this.CategoryTags.Clear();
            CategoryTags.AddRange(
                TagAggregationService.Current.RetrieveCategoryTags(OperatingContext).OrderBy(tag => tag.TagName).Select(tag => new CategoryTagViewItem(tag)));

            // Without preserveSelection, or with nothing open, the old SelectedCategory (if any)
            // is kept as is, even though it is no longer one of the new items.
            if (!preserveSelection || SelectedCategory == null)
            {
                return;
            }

            // Name matching is needed because every item in the rebuilt list is a new object.
            // Example: "Orders" was open, the tags reload, and the new "Orders" item is found and
            // reopened.
            var categoryTagItem = _CategoryTags.FirstOrDefault(o => o.Name == SelectedCategory.Name);

            // Passes deselect=true so the setter sees null and then the new item, which guarantees
            // that every dependent notification fires.
            if (categoryTagItem != null)
            {
                this.SelectCategoryTag(categoryTagItem, true);
            }
            else
            {
                // The category vanished, for example after a rename or after its last model was
                // removed, so the pane closes.
                SelectedCategory = null;
            }
        }

        /// <summary>
        /// Returns every non-missing model carrying the selected category's tag, across all model
        /// types. With no category it returns an empty list, so every count description reads zero.
        /// </summary>
        private List<IModelDefinition> GetCategoryModels()
        {
            var categoryModels = new List<IModelDefinition>();

            // Each call queries the tag service again; the count properties don't cache anything.
            if (SelectedCategory != null)
            {
                categoryModels.AddRange(
                    TagAggregationService.Current.FindModelsWithTag(SelectedCategory.Tag)
                        .Where(model => !model.IsMissingModel));
            }

            return categoryModels;
        }

        /// <summary>
        /// Opens a category and picks a starting filter. The filter begins at Entity and moves to
        /// whichever model type has strictly more models than the current filter. Ties keep the
        /// type visited earlier, which makes Entity the winner over any type that only equals it.
        /// </summary>
        private void SelectCategoryTag(CategoryTagViewItem o, bool deselect)
        {
            // Clears the highlight on the previously open tag. With deselect, the selection is
            // also nulled first, so the assignment below always counts as a change.
            if (this.SelectedCategory != null)
            {
                SelectedCategory.IsSelected = false;
                if (deselect)
                {
                    SelectedCategory = null;
                }
            }

            // Sets the new tag's highlight before it becomes SelectedCategory, so the item is
            // already marked when the selection notifications fire.
            o.IsSelected = true;
            this.SelectedCategory = o;

            // Resets the filter, so each selection starts from Entity rather than from the filter
            // last used.
            this.FilteredModelType = ModelType.Entity;

            // Walks every ModelType value in the order Enum.GetValues returns them, comparing that
            // type's count against the current filter's count.
            foreach (var type in Enum.GetValues(typeof (ModelType)))
            {
                var modelType = (ModelType) type;

                // The count for the filter currently in force. When it is ServiceReference, it is
                // the combined REST, SOAP and gRPC total, matching what the list would show.
                var filterOnEntityTypesCount = FilteredModelType == ModelType.ServiceReference ?
                                                TagAggregationService.Current.FindModelsWithTag(SelectedCategory.Tag).Where(model => !model.IsMissingModel && (model.ModelType == ModelType.RestServiceReference || model.ModelType == ModelType.SoapServiceReference || model.ModelType == ModelType.GrpcServiceReference)).Count() :
                                                TagAggregationService.Current.FindModelsWithTag(SelectedCategory.Tag).Where(model => !model.IsMissingModel).Count(model => FilteredModelType == model.ModelType);

                // The count for the candidate type. A candidate of ServiceReference counts the
                // three kinds together, while a single kind such as SoapServiceReference counts
                // alone.
                var externalServiceModelsCount = modelType == ModelType.ServiceReference ?
                                                TagAggregationService.Current.FindModelsWithTag(SelectedCategory.Tag).Where(model => !model.IsMissingModel && (model.ModelType == ModelType.RestServiceReference || model.ModelType == ModelType.SoapServiceReference || model.ModelType == ModelType.GrpcServiceReference)).Count() :
                                                TagAggregationService.Current.FindModelsWithTag(SelectedCategory.Tag).Where(model => !model.IsMissingModel).Count(model => modelType == model.ModelType);

                // A strict comparison makes the filter land on the type with the largest count.
                // Example: 2 entities and 5 views end on View. Adopting a single REST, SOAP or
                // gRPC value stores ServiceReference, so a later candidate is compared against the
                // combined total.
                if (externalServiceModelsCount > filterOnEntityTypesCount)
                {
                    this.FilteredModelType = modelType;
                }
            }
            // Fills the shared list for the chosen category and filter and re-announces the counts
            // and add/edit flags.
            RefreshCategoryModelDefinitions();
        }

        /// <summary>
        /// Rebuilds the displayed list from the tag service for the selected category under
        /// FilteredModelType, sorted by DisplayName. Without a selection it returns before
        /// clearing, so the old contents remain, although SelectedCategoryModelDefinitions hides
        /// them.
        /// </summary>
        private void RefreshCategoryModelDefinitions()
        {
            if (SelectedCategory == null)
            {
                return;
            }

            // Cleared before refilling so no models from the previous filter or category remain.
            _CategorizedModelDefinitions.Clear();

            // ServiceReference has no models of its own type, so the list is built from the REST,
            // SOAP and gRPC kinds together.
            if (FilteredModelType == ModelType.ServiceReference)
            {
                _CategorizedModelDefinitions.AddRange( TagAggregationService.Current.FindModelsWithTag(SelectedCategory.Tag).Where(model => !model.IsMissingModel && (model.ModelType == ModelType.RestServiceReference || model.ModelType == ModelType.SoapServiceReference || model.ModelType == ModelType.GrpcServiceReference)).OrderBy(model => model.DisplayName));
            }
            else
            {
                _CategorizedModelDefinitions.AddRange(TagAggregationService.Current.FindModelsWithTag(SelectedCategory.Tag).Where(model => !model.IsMissingModel && model.ModelType == FilteredModelType).OrderBy(model => model.DisplayName));
            }

            // Counts are derived from the tag service on each read, so only notifications are
            // needed here and no values are stored.
            RefreshModelCounts();

            // The add and edit states are computed from the refilled list, so they are announced
            // again now that it holds the selected category's models.
            OnPropertyChanged(nameof(CanAddEntities));
            OnPropertyChanged(nameof(CanAddEnumerations));
            OnPropertyChanged(nameof(CanAddViews));
            OnPropertyChanged(nameof(CanAddViewElementPacks));
            OnPropertyChanged(nameof(CanEditLocales));
            OnPropertyChanged(nameof(CanEditResources));
        }

        /// <summary>
        /// Notifies bindings that these count labels should be re-read.
        /// DataTransferModelCountDescription is not in this list.
        /// </summary>
        private void RefreshModelCounts()
        {
            OnPropertyChanged(nameof(EntityModelCountDescription));
            OnPropertyChanged(nameof(ElementPackModelCountDescription));
            OnPropertyChanged(nameof(QueryServiceModelCountDescription));
            OnPropertyChanged(nameof(ViewModelCountDescription));
            OnPropertyChanged(nameof(ExternalReferenceModelCountDescription));
            OnPropertyChanged(nameof(ServiceReferenceModelCountDescription));
        }

        /// <summary>
        /// Bound to the type filter buttons. The parameter is nullable, so a missing command
        /// parameter arrives as null.
        /// </summary>
        private void ChangeFilteredModelTypesAction(ModelType? modelType)
        {
            // A null type leaves both the filter and the list unchanged.
            if (modelType == null)
            {
                return;
            }

            // Going through the setter folds the REST, SOAP and gRPC values into ServiceReference
            // before the list is rebuilt.
            FilteredModelType = modelType.Value;

            // The setter doesn't refill the model list itself, so the refresh must follow the
            // assignment explicitly.
            this.RefreshCategoryModelDefinitions();
        }
        #endregion

        #endregion
    }
}
