/*
 * Lets the user edit, for one library, which view elements may be placed in each container
 * property of each container view element, held as a three-level tree of container items, property
 * items and checkbox items. InitializeModel loads a clone of the stored compatibility, or creates
 * a new unsaved one, and EstablishViewElementCompatibility rebuilds the tree from it, seeding each
 * checkbox from the stored Allowed flag. Checkbox changes flow through
 * PropertyChangedEventHandler, which copies the new state to derived elements and recomputes the
 * select-all flag unless _isInitialized is false or _ignoreStateChanges is set. Saving copies the
 * checked items back into the model, saves it, then reloads and restores the selection. The
 * ChangeMonitor must exist before the tree is built, because each property item's collection is
 * registered with it.
 */
namespace Renravel.UI.View.ViewElementCompatibilityEditor
{
   using System;
   using System.Collections.Generic;
   using System.Collections.ObjectModel;
   using System.ComponentModel;
   using System.Linq;
   using System.Windows;
   using Renravel.Common;
   using Renravel.Infrastructure.Composition;
   using Renravel.Infrastructure.Navigation;
   using Renravel.Infrastructure.UserInterface;
   using MiriRa.BoundedContext;
   using MiriRa.Common;
   using MiriRa.Configuration;
   using MiriRa.Entity;
   using MiriRa.Project;
   using MiriRa.View;
   using Prism.Commands;
   using Prism.Regions;

   public class ViewElementCompatibilityEditorViewModel : EditorViewModelBase, IViewElementCompatibilityEditorViewModel
   {
      /// <summary>
      /// Cache from a containing view element definition to itself plus every definition deriving
      /// from it, sorted by name; cleared on each rebuild of the tree.
      /// </summary>
      private readonly IDictionary<IViewElementDefinition, IList<IViewElementDefinition>> _elementDerivedViewElements;

      private ChangeMonitor _changeMonitor;
      /// <summary>
      /// Set while the tree is built or select-all runs, so IsChecked changes made by code do not
      /// cascade to derived elements.
      /// </summary>
      private bool _ignoreStateChanges;
      /// <summary>
      /// False during InitializeModel, so IsChecked changes made while loading are ignored by the
      /// handler.
      /// </summary>
      private bool _isInitialized;
      /// <summary>
      /// Newest model update timestamp seen at the last load or refresh; InitializeModel compares
      /// it to detect stored changes made since.
      /// </summary>
      private long _lastLoadTimestamp;
      /// <summary>
      /// Stored compatibility as found by the service; the editor works on a clone of it, never on
      /// this instance.
      /// </summary>
      private IViewElementCompatibility _originalVersion;
      private ContainerElementViewItem _selectedContainerElementViewItem;
      private ContainerPropertyViewItem _selectedContainerPropertyViewItem;
      private IViewElementCompatibility _viewElementCompatibility;
      private bool _areAllViewElementsSelected;
      private DelegateCommand _selectAllViewElementsCommand;
      private ObservableCollection<ContainerElementViewItem> _containerViewElementItems;

      public override IEditableComponent EditableComponent => ViewElementCompatibility;

      public override IOperatingContext OperatingContext => LibraryDefinition.Context;

      public IProjectDefinition ProjectDefinition => MiriRa.Project.ProjectDefinition.Current;

      public ILibraryDefinition LibraryDefinition => ViewElementCompatibility.LibraryDefinition;

      public ContainerElementViewItem SelectedContainerElementViewItem
      {
         get
         {
            return _selectedContainerElementViewItem;
         }
         set
         {
            if (Equals(_selectedContainerElementViewItem, value))
            {
               return;
            }

            OnPropertyChanging(nameof(SelectedContainerElementViewItem));
            _selectedContainerElementViewItem = value;
            this.OnPropertyChanged(nameof(SelectedContainerElementViewItem));

            // Picking a container always moves the property selection to that container's first
            // property, or to null when nothing is selected.
            SelectedContainerPropertyViewItem = SelectedContainerElementViewItem?.ContainerPropertyItems.FirstOrDefault();
         }
      }

      public ContainerPropertyViewItem SelectedContainerPropertyViewItem
      {
         get
         {
            return _selectedContainerPropertyViewItem;
         }
         set
         {
            if (Equals(_selectedContainerPropertyViewItem, value))
            {
               return;
            }

            OnPropertyChanging(nameof(SelectedContainerPropertyViewItem));
            _selectedContainerPropertyViewItem = value;
            this.OnPropertyChanged(nameof(SelectedContainerPropertyViewItem));

            // The select-all checkbox reflects only the currently selected property's items, so it
            // is recomputed whenever that selection changes.
            DetermineAllElementsSelectedState();
         }
      }

      public override string Title => $"Edit Compatibilities: {LibraryDefinition.Name}";

      /// <summary>
      /// Bound to the select-all checkbox; ExecuteSelectAllViewElementsCommand reads it to decide
      /// whether to check or clear every item.
      /// </summary>
      public bool AreAllViewElementsSelected
      {
         get
         {
            return _areAllViewElementsSelected;
         }
         set
         {
            if (_areAllViewElementsSelected == value)
            {
               return;
            }

            OnPropertyChanging(nameof(AreAllViewElementsSelected));
            _areAllViewElementsSelected = value;
            this.OnPropertyChanged(nameof(AreAllViewElementsSelected));
         }
      }

      public DelegateCommand SelectAllViewElementsCommand
      {
         get
         {
            return _selectAllViewElementsCommand;
         }
         private set
         {
            if (Equals(_selectAllViewElementsCommand, value))
            {
               return;
            }

            OnPropertyChanging(nameof(SelectAllViewElementsCommand));
            _selectAllViewElementsCommand = value;
            this.OnPropertyChanged(nameof(SelectAllViewElementsCommand));
         }
      }

      public IViewElementCompatibility ViewElementCompatibility
      {
         get
         {
            return _viewElementCompatibility;
         }
         set
         {
            // EditableComponent, LibraryDefinition, OperatingContext and Title are all derived
            // from this model, so each is notified together with it.
            OnPropertyChanging(nameof(EditableComponent));
            OnPropertyChanging(nameof(LibraryDefinition));
            OnPropertyChanging(nameof(OperatingContext));
            OnPropertyChanging(nameof(Title));
            OnPropertyChanging(nameof(ViewElementCompatibility));

            if (Equals(_viewElementCompatibility, value))
            {
               return;
            }

            // Stores the model and rebuilds the whole item tree from it.
            EstablishViewElementCompatibility(value);

            this.OnPropertyChanged(nameof(EditableComponent));
            this.OnPropertyChanged(nameof(LibraryDefinition));
            this.OnPropertyChanged(nameof(OperatingContext));
            this.OnPropertyChanged(nameof(Title));
            this.OnPropertyChanged(nameof(ViewElementCompatibility));
         }
      }



      public ObservableCollection<ContainerElementViewItem> ContainerViewElementItems
      {
         get
         {
            return _containerViewElementItems;
         }
         private set
         {
            // CheckedContainerViewElementItems is computed from this collection, so both are
            // notified.
            OnPropertyChanging(nameof(CheckedContainerViewElementItems));
            OnPropertyChanging(nameof(ContainerViewElementItems));

            if (object.Equals(ContainerViewElementItems, value))
            {
               return;
            }

            _containerViewElementItems = value;
            this.OnPropertyChanged(nameof(CheckedContainerViewElementItems));
            this.OnPropertyChanged(nameof(ContainerViewElementItems));
         }
      }

      /// <summary>
      /// Recomputed on every read: containers having at least one property with a checked
      /// compatible element.
      /// </summary>
      private IList<ContainerElementViewItem> CheckedContainerViewElementItems => ContainerViewElementItems.Where(containerElementViewItem => containerElementViewItem.AreAnyCompatiblePropertiesChecked()).ToList();

      public ViewElementCompatibilityEditorViewModel(IViewElementCompatibilityEditorView view)
         : base(view)
      {
         _elementDerivedViewElements = new Dictionary<IViewElementDefinition, IList<IViewElementDefinition>>();

         ContainerViewElementItems = new ObservableCollection<ContainerElementViewItem>();

         // Subscribe and Unsubscribe use the monitor that StartMonitoring creates, so the
         // monitoring pair is passed first.
         AutoCleanupAction(StartMonitoring, StopMonitoring);
         AutoCleanupAction(Subscribe, Unsubscribe);
      }

      public override void InitializeModel(NavigationContext navigationContext)
      {
         using (WaitCursor.StartWait())
         {
            _isInitialized = false;

            var parameters = new ViewElementCompatibilityEditorNavigationParameters(navigationContext.Parameters);

            // First navigation loads the model. Later navigations refresh only when stored view
            // element or compatibility models changed since the last load, there are no unsaved
            // edits and the model exists in storage.
            if (ViewElementCompatibility == null)
            {
               Load(parameters);
            }
            else if (_lastLoadTimestamp < GetLatestModelUpdateTimestamp()
                     && !IsDirty
                     && !HasNeverBeenSaved)
            {
               // The monitor is paused so that rebuilding the tree is not taken as a user edit.
               _changeMonitor.Pause();
               TryRefresh();
               _changeMonitor.Resume();
            }

            // Checkbox changes count as user edits only after this point.
            _isInitialized = true;

            RecordTimestampOfUpdate();
         }
      }

      protected override void ConfigureCommands()
      {
         base.ConfigureCommands();
         SelectAllViewElementsCommand = new DelegateCommand(ExecuteSelectAllViewElementsCommand);
      }

      protected override void ExecuteSaveCommand()
      {
         using (WaitCursor.StartWait())
         {
            IsSaving = true;

            // The edited model is rebuilt from the checkboxes before saving, because the
            // checkboxes, not the model, hold the current state while editing.
            AssignViewElementCompatibility();

            SaveComponent();

            // Replaces the edited model with a fresh clone of what was just stored and clears the
            // dirty flag.
            RefreshViewElementCompatibility();

            IsSaving = false;
         }
      }

      protected override bool CanExecuteSaveCommand()
      {
         // Saving needs unsaved changes, an unlocked component and the latest version all at once.
         if (IsDirty
             && !IsLocked
             && IsLatestVersion)
         {
            return true;
         }

         return false;
      }

      protected override bool TryRefresh()
      {
         // Re-reads by id; when the stored compatibility is gone, false is returned and the
         // current model and tree stay as they are.
         _originalVersion = ViewElementCompatibilityService.Current.FindById(EditableComponent.Id);

         if (_originalVersion == null)
         {
            return false;
         }

         EstablishViewElementCompatibility((IViewElementCompatibility)_originalVersion.Clone());
         return true;
      }

      protected override bool IsNavigationTarget(NavigationContext navigationContext)
      {
         var parameters = new ViewElementCompatibilityEditorNavigationParameters(navigationContext.Parameters);
         // The existing editor is reused when navigation targets the same library id.
         return ViewElementCompatibility.LibraryDefinition.Id == parameters.LibraryId;
      }

      protected override void UpdateModel(IModelDefinition updateFromSource)
      {
      }

      private void EstablishViewElementCompatibility(IViewElementCompatibility compatibility)
      {
         _viewElementCompatibility = compatibility;
         Initialize();
      }

      private void RefreshViewElementCompatibility()
      {
         // Paused so that clearing IsDirty and rebuilding the tree do not register as changes.
         _changeMonitor.Pause();

         IsDirty = false;

         // The rebuild creates new item objects and selects the first container, so the previous
         // selection is captured first and matched again afterwards.
         var selectedContainerElement = SelectedContainerElementViewItem;
         var selectedContainerProperty = SelectedContainerPropertyViewItem;

         Refresh();

         RestoreColumnsSelectedState(selectedContainerElement, selectedContainerProperty);
         UpdateVersionControlStatus(true);

         SaveCommand.RaiseCanExecuteChanged();

         _changeMonitor.Resume();
      }

      /// <summary>
      /// Matches by underlying container view element and container property, not by item instance,
      /// since the items were recreated.
      /// </summary>
      private void RestoreColumnsSelectedState(ContainerElementViewItem selectedContainerElement, ContainerPropertyViewItem selectedContainerProperty)
      {
         if (ContainerViewElementItems != null
             && selectedContainerElement != null)
         {
            var matchingContainerElement =
               ContainerViewElementItems
                  .FirstOrDefault(elementViewItem => Equals(elementViewItem.ContainerViewElement, selectedContainerElement.ContainerViewElement));

            if (matchingContainerElement != null)
            {
               SelectedContainerElementViewItem = matchingContainerElement;

               if (selectedContainerProperty != null)
               {
                  // Only properties that have checked elements are searched; if none matches, the
                  // property stays at the container's first property, set by the container
                  // selection above.
                  var matchingContainerProperty =
                     matchingContainerElement
                        .CheckedContainerPropertyItems
                        .FirstOrDefault(propertyViewItem => Equals(propertyViewItem.ContainerProperty, selectedContainerProperty.ContainerProperty));

                  if (matchingContainerProperty != null)
                  {
                     SelectedContainerPropertyViewItem = matchingContainerProperty;
                  }
               }
            }
         }
      }

      private void Refresh()
      {
         _originalVersion = ViewElementCompatibilityService.Current.FindById(EditableComponent.Id);
         // Unlike TryRefresh, there is no null check on the re-read model here.
         EstablishViewElementCompatibility((IViewElementCompatibility)_originalVersion.Clone());

         RecordTimestampOfUpdate();
      }

      private void DetermineAllElementsSelectedState()
      {
         AreAllViewElementsSelected = AreAllCompatibleElementsChecked();
      }

      private void Initialize()
      {
         // The derived-element cache is dropped so definitions changed since the last build are
         // read afresh.
         _elementDerivedViewElements.Clear();
         InitializeContainerViewElementItems();
      }

      private void InitializeContainerViewElementItems()
      {
         // Building items assigns IsChecked from stored flags; this keeps those assignments from
         // cascading to derived elements.
         _ignoreStateChanges = true;

         List<ContainerElementViewItem> viewElementContainers = new List<ContainerElementViewItem>();

         // A library with no view element definitions of its own gets an empty tree.
         if (LibraryDefinition.ViewElementDefinitions.Any())
         {
            var candidateViewElementContainers = ViewElementDefinitionService.Current.FindViewElementContainers(OperatingContext).ToList();

            if (candidateViewElementContainers.IsNotEmpty())
            {
               foreach (var viewElement in candidateViewElementContainers.OrderBy(viewElement => viewElement.Name))
               {
                  // Returns null for containers with no qualifying property, and such containers
                  // are left out.
                  var containerElementViewItem = GetContainerElementViewItem(viewElement);

                  if (containerElementViewItem != null)
                  {
                     viewElementContainers.Add(containerElementViewItem);
                  }
               }
            }
         }

         // The existing collection instance is kept and refilled rather than replaced.
         if (ContainerViewElementItems == null)
         {
            ContainerViewElementItems = new ObservableCollection<ContainerElementViewItem>();
         }

         if (ContainerViewElementItems.IsNotEmpty())
         {
            ContainerViewElementItems.Clear();
         }

         ContainerViewElementItems.AddRange(viewElementContainers);

         if (ContainerViewElementItems.IsNotEmpty())
         {
            // Selecting the first container also selects its first property and sets the
            // select-all state.
            SelectedContainerElementViewItem = ContainerViewElementItems.FirstOrDefault();
         }

         _ignoreStateChanges = false;
      }

      private ContainerElementViewItem GetContainerElementViewItem(IViewElementDefinition viewElement)
      {
         ContainerElementViewItem containerElementViewItem = null;

         // Yields null rather than an empty list when no property qualifies.
         var containerViewItems = GetContainerPropertyViewItems(viewElement);

         if (containerViewItems.IsNotEmpty())
         {
            containerElementViewItem = new ContainerElementViewItem(viewElement, containerViewItems);
         }

         return containerElementViewItem;
      }

      private IList<ContainerPropertyViewItem> GetContainerPropertyViewItems(IViewElementDefinition viewElement)
      {
         // Properties are ordered by name; one that offers no candidate elements yields no item.
         var containerProperties = ViewElementDefinitionService.Current.FindAllViewElementContainerProperties(viewElement, OperatingContext).ToList();
         List<ContainerPropertyViewItem> containerPropertyViewItems = null;

         if (containerProperties.IsNotEmpty())
         {
            foreach (var containerProperty in containerProperties.OrderBy(property => property.Name))
            {
               var containerPropertyViewItem = GetContainerPropertyViewItem(viewElement, containerProperty);
               if (containerPropertyViewItem != null)
               {
                  if (containerPropertyViewItems == null)
                  {
                     containerPropertyViewItems = new List<ContainerPropertyViewItem>();
                  }
                  containerPropertyViewItems.Add(containerPropertyViewItem);
               }
            }
         }

         return containerPropertyViewItems;
      }

      private ContainerPropertyViewItem GetContainerPropertyViewItem(IViewElementDefinition viewElement, SimpleEntityDefinitionProperty containerProperty)
      {
         ContainerPropertyViewItem containerPropertyViewItem = null;

         // Null when the stored model has no entry for this container and property pair; the items
         // are then built without stored flags.
         var viewElementContainer = GetContainerElement(viewElement, containerProperty);
         var compatibilityElementViewItems = GetCompatibilityElementViewItems(viewElement, containerProperty, viewElementContainer);

         if (compatibilityElementViewItems.IsNotEmpty())
         {
            containerPropertyViewItem = new ContainerPropertyViewItem(containerProperty, compatibilityElementViewItems);

            // Registering the collection lets the monitor detect edits to these checkboxes.
            _changeMonitor.MonitorCollection<ObservableCollection<CompatibleElementViewItem>, CompatibleElementViewItem>(containerPropertyViewItem.CompatibleElements);
         }

         return containerPropertyViewItem;
      }

      private CompatibleContainerElement GetContainerElement(IViewElementDefinition viewElement, SimpleEntityDefinitionProperty containerProperty)
      {
         // A stored entry is keyed by both the container element id and the property id.
         return ViewElementCompatibility.ContainerElements.FirstOrDefault(containerElement => containerElement.ContainerViewElementId == viewElement.Id
                                                                                              && containerElement.CompatiblePropertyId == containerProperty.Id);
      }

      private IList<CompatibleElementViewItem> GetCompatibilityElementViewItems(IViewElementDefinition viewElement, SimpleEntityDefinitionProperty containerProperty, CompatibleContainerElement viewElementContainer)
      {
         List<CompatibleElementViewItem> compatibleElementViewItems = null;

         // Null when the property's inner type is not a view element definition.
         var compatibleViewElements = GetCandidateDerivedViewElements(viewElement, containerProperty);

         if (compatibleViewElements.IsNotEmpty())
         {
            foreach (var compatibleViewElement in compatibleViewElements)
            {
               // Every candidate gets an item; the stored entry, if any, only decides its checked
               // state.
               var itemViewElement = GetCompatibleElementViewItem(compatibleViewElement, viewElementContainer);

               if (compatibleElementViewItems == null)
               {
                  compatibleElementViewItems = new List<CompatibleElementViewItem>();
               }

               compatibleElementViewItems.Add(itemViewElement);
            }
         }

         return compatibleElementViewItems;
      }

      private IList<IViewElementDefinition> GetCandidateDerivedViewElements(IViewElementDefinition viewElement, SimpleEntityDefinitionProperty containerProperty)
      {
         // The property's inner data type names the view element kind the container accepts;
         // candidates are that kind and its derived kinds.
         var containerViewElementDefinition = containerProperty.DataType.InnerTypeDefinition.ModelDefinition as IViewElementDefinition;

         if (containerViewElementDefinition != null)
         {
            return GetCandidateDerivedViewElements(viewElement, containerViewElementDefinition);
         }

         return null;
      }

      private IList<IViewElementDefinition> GetCandidateDerivedViewElements(IViewElementDefinition viewElementDefinition, IViewElementDefinition containingViewElementDefinition)
      {
         // Derived-element lists are cached per containing definition and reused for every
         // container and property until the items are next rebuilt, which clears the cache.
         if (!_elementDerivedViewElements.TryGetValue(containingViewElementDefinition, out var compatibleViewElements))
         {
            compatibleViewElements = ViewElementDefinitionService.Current.RetrieveDefinitions(OperatingContext).Where(definition => Equals(definition, containingViewElementDefinition) || definition.DerivesFrom(containingViewElementDefinition))
                                                                 .OrderBy(viewElementDefinitionService => viewElementDefinitionService.Name).ToList();
            _elementDerivedViewElements.Add(containingViewElementDefinition, compatibleViewElements);
         }

         // Example: with definitions A, B deriving from A, and C unrelated, the cached list for A
         // is [A, B]. A container from this library gets [A, B]; a container from another library
         // gets only those of A and B that belong to this library.
         IList<IViewElementDefinition> candidateViewElements;
         if (Equals(viewElementDefinition.LibraryDefinition, LibraryDefinition))
         {
            candidateViewElements = compatibleViewElements;
         }
         else
         {
            candidateViewElements = compatibleViewElements.Where(derivedViewElement => Equals(derivedViewElement.LibraryDefinition, LibraryDefinition)).ToList();
         }

         return candidateViewElements;
      }

      private CompatibleElementViewItem GetCompatibleElementViewItem(IViewElementDefinition viewElementDefinition, CompatibleContainerElement viewElementContainer)
      {         
         var itemViewElement = new CompatibleElementViewItem(viewElementDefinition);
         // Items without a stored entry keep their default IsChecked value.
         var compatibleViewElement = DetermineCompatibleViewElement(viewElementDefinition, viewElementContainer);

         if (compatibleViewElement != null)
         {
            itemViewElement.IsChecked = compatibleViewElement.Allowed;
         }

         // The handler is attached now and detached on cleanup, so every item feeds the cascade
         // and select-all logic.
         AutoCleanupAction(() => itemViewElement.PropertyChanged += PropertyChangedEventHandler,
                           () => itemViewElement.PropertyChanged -= PropertyChangedEventHandler);

         return itemViewElement;
      }

      private CompatibleViewElement DetermineCompatibleViewElement(IViewElementDefinition viewElementDefinition, CompatibleContainerElement viewElementContainer)
      {
         CompatibleViewElement compatibleViewElement = null;

         if (viewElementContainer != null)
         {
            compatibleViewElement = viewElementContainer.CompatibleViewElements.FirstOrDefault(element => element.CompatibleElementId == viewElementDefinition.Id);
         }

         return compatibleViewElement;
      }

      private bool AreAllCompatibleElementsChecked()
      {
         if (SelectedContainerElementViewItem != null
             && SelectedContainerPropertyViewItem != null)
         {
            // An empty property item would report true, since All over no elements is true.
            return SelectedContainerPropertyViewItem.CompatibleElements.All(compatibleElement => compatibleElement.IsChecked);
         }

         return false;
      }

      private void Load(ViewElementCompatibilityEditorNavigationParameters parameters)
      {
         // The library id from the navigation parameters selects which library's compatibility is
         // edited.
         var library = LibraryDefinitionService.Current.FindById(parameters.LibraryId);

         _originalVersion = ViewElementCompatibilityService.Current.FindCompatibility(library);

         if (_originalVersion != null)
         {
            EstablishViewElementCompatibility((IViewElementCompatibility)_originalVersion.Clone());
         }
         else
         {
            // With no stored compatibility a new one is created, marked dirty and never saved, so
            // Save can be enabled at once.
            var viewElementCompatibility = new ViewElementCompatibility(library.LibraryDco);
            EstablishViewElementCompatibility(viewElementCompatibility);

            IsDirty = true;
            HasNeverBeenSaved = true;
         }
      }

      private void ExecuteCompatibilityElementStateChanged(CompatibleElementViewItem compatibleElementViewItem)
      {
         if (SelectedContainerElementViewItem != null && SelectedContainerPropertyViewItem != null)
         {
            // The toggled element is used as the containing definition here, giving every
            // definition deriving from it, with the library filter applied for the selected
            // container. Example: checking A where B derives from A also checks B in the selected
            // property.
            var derivedViewElements = GetCandidateDerivedViewElements(SelectedContainerElementViewItem.ContainerViewElement, compatibleElementViewItem.CompatibleElement).Except(new[] { compatibleElementViewItem.CompatibleElement }).ToList();

            if (derivedViewElements.IsNotEmpty())
            {
               foreach (var compatiblePropertyViewItem in SelectedContainerPropertyViewItem.CompatibleElements)
               {
                  if (derivedViewElements.Any(derivedViewElement => Equals(derivedViewElement, compatiblePropertyViewItem.CompatibleElement)))
                  {
                     // Setting IsChecked re-enters the handler, so the change also runs from each
                     // derived item in turn; every target already derives from the toggled
                     // element, so all end up with the same state.
                     compatiblePropertyViewItem.IsChecked = compatibleElementViewItem.IsChecked;
                  }
               }
            }
         }
      }

      private void RecordTimestampOfUpdate()
      {
         _lastLoadTimestamp = GetLatestModelUpdateTimestamp();
      }

      private long GetLatestModelUpdateTimestamp()
      {
         // Takes the newest update across view element and view element compatibility models, so a
         // change to either triggers a refresh.
         return UserSettings.Current.GetLatestModelUpdateTimestamp(ModelType.ViewElement, ModelType.ViewElementCompatibility);
      }

      private void SetColumnsAllSelectedState(bool isSelected)
      {
         // Acts only on the property selected now; other properties are left unchanged.
         if (SelectedContainerElementViewItem != null
             && SelectedContainerPropertyViewItem != null)
         {
            foreach (var compatiblePropertyViewItem in SelectedContainerPropertyViewItem.CompatibleElements)
            {
               compatiblePropertyViewItem.IsChecked = isSelected;
            }
         }
      }

      private void AssignViewElementCompatibility()
      {
         // The model is cleared and rebuilt from checked items only, so a pair with nothing
         // checked has no stored entry afterwards.
         ViewElementCompatibility.ContainerElements.Clear();

         foreach (var containerElementViewItem in CheckedContainerViewElementItems)
         {
            foreach (var containerPropertyViewItem in containerElementViewItem.CheckedContainerPropertyItems)
            {
               var containerElement = ViewElementCompatibility.ContainerElements.Add(containerElementViewItem.ContainerViewElement.Id, containerPropertyViewItem.ContainerProperty.Id);

               foreach (var compatibleElementViewItem in containerPropertyViewItem.CheckedCompatibleElements)
               {
                  // The item's IsChecked is stored as the Allowed flag that
                  // DetermineCompatibleViewElement reads back on the next build.
                  containerElement.CompatibleViewElements.Add(compatibleElementViewItem.CompatibleElement.Id, compatibleElementViewItem.IsChecked);
               }
            }
         }
      }

      private void ExecuteSelectAllViewElementsCommand()
      {
         // Every item gets the same value, so cascading to derived elements is skipped while they
         // are set.
         _ignoreStateChanges = true;

         SetColumnsAllSelectedState(AreAllViewElementsSelected);

         _ignoreStateChanges = false;
      }

      private void PropertyChangedEventHandler(object sender, PropertyChangedEventArgs args)
      {
         // Only IsChecked changes matter, and only once initialization has finished.
         if (_isInitialized
             && args.PropertyName == "IsChecked")
         {
            var compatibleElementViewItem = (CompatibleElementViewItem)sender;

            if (!_ignoreStateChanges)
            {
               ExecuteCompatibilityElementStateChanged(compatibleElementViewItem);
               DetermineAllElementsSelectedState();
            }
         }
      }

      private void StartMonitoring()
      {
         // Created before any item is built, since building the tree registers collections with
         // this monitor.
         _changeMonitor = new ChangeMonitor(this);
      }

      private void StopMonitoring()
      {
         _changeMonitor.StopMonitoring();
      }

      private void Subscribe()
      {
         _changeMonitor.ChangeDetected += HandleChangeDetectedEvent;
      }

      private void Unsubscribe()
      {
         _changeMonitor.ChangeDetected -= HandleChangeDetectedEvent;
      }
   }
}
