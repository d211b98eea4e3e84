/*
 * Runs an editor for a view-element container definition. It keeps a diagram of view nodes, a
 * toolbox of view elements, a properties panel, commands for the definition's behaviors, and a
 * live web preview. Diagram edits such as adding children, pasting and arranging call
 * AutoRefreshPreview. When auto-refresh is on, that calls RefreshPreview, which builds a Clone()
 * of the definition on a background task; RequestPreviewLoad then writes the preview HTML, locale
 * and view JSON files and raises LivePreviewUpdateRequested. ArrangeDiagram lays nodes out as an
 * indented tree and caches a layout hash for each diagram so it skips unchanged layouts. When
 * SelectedNodes changes, PropertyChangedHandler opens the matching properties editor in the
 * properties region.
 */
using Renravel.Infrastructure.UserInterface;
namespace Renravel.UI.View.ViewEditorCommon
{
    using Renravel.Build;
    using Renravel.Common;
    using Renravel.Common.Attribute;
    using Renravel.Common.Collection;
    using Renravel.Common.Configuration;
    using Renravel.Common.Events;
    using Renravel.Common.Extension;
    using Renravel.Common.Identifiers;
    using Renravel.Common.ServiceLocation;
    using Renravel.Common.Utility;
    using Renravel.Dal.Interface;
    using Renravel.Infrastructure;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.Utility;
    using MiriRa.Common;
    using MiriRa.Configuration;
    using MiriRa.Entity;
    using MiriRa.Events;
    using MiriRa.Process;
    using MiriRa.Project;
    using MiriRa.Refactoring;
    using MiriRa.TypeDefinition;
    using MiriRa.View;
    using MiriRa.View.Preview;
    using Renravel.UI.Common.UserControls.Refactoring;
    using Renravel.UI.Common.UserControls.ViewEditor;
    using Renravel.UI.Common.UserControls.WebViewer;
    using Renravel.UI.View.EntityEditor;
    using Renravel.UI.View.ProcessEditor;
    using Renravel.UI.View.ProcessExplorer;
    using Renravel.UI.View.Refactoring;
    using Mindscape.WpfDiagramming;
    using Mindscape.WpfDiagramming.Foundation;
    using Prism.Commands;
    using Prism.Events;
    using Prism.Regions;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;

    public abstract class ViewElementContainerEditorViewModelBase
        : EditorViewModelBase
    {
        /// <summary>
        /// Layout hash recorded for each diagram model after ArrangeDiagram positions it; a later
        /// arrange does nothing while the model's CalculateLayoutHash still equals the stored
        /// value.
        /// </summary>
        private readonly Dictionary<ViewDiagramModel, string> diagramLayoutHashLookup;

        /// <summary>
        /// Serializes CleanupPreviewContent, which can be reached both from the Dispose cleanup
        /// actions and from RequestPreviewLoad when a load finishes after disposal.
        /// </summary>
        private readonly object lockObject;

        /// <summary>
        /// Weak references to process editors opened by EditBehaviorCommand for non-local
        /// behaviors. The command searches their live targets for one editing the same process, so
        /// the new navigation can pass that editor's process id.
        /// </summary>
        private readonly List<NullableWeakReference<IProcessEditorViewModel>> activeEditors;

        /// <summary>
        /// Created on first use by BeginArrangeDiagram with a 200 ms interval and reused after
        /// that.
        /// </summary>
        private DispatcherTimer arrangeDiagramTimer;

        /// <summary>
        /// Created on first read of AvailableViewElements; PopulateAvailableViewElements clears and
        /// refills it in place, so bindings keep the same instance.
        /// </summary>
        private ObservableCollection<ViewElementItemContainer> availableViewElements;

        /// <summary>
        /// Backing value for IsPreviewAutoRefreshed; AutoRefreshPreview only rebuilds the preview
        /// while it is true.
        /// </summary>
        private bool automaticallyRefreshView;

        /// <summary>
        /// ViewElementDefinitionService timestamp seen at the last toolbox fill; it starts at 0,
        /// and the toolbox is rebuilt only when the service reports a larger timestamp.
        /// </summary>
        private long availableViewElementsLastUpdate;

        /// <summary>
        /// Everything after the first two namespace components, including its leading dot, as split
        /// out by SplitNamespace.
        /// </summary>
        private string namespaceExtension;

        /// <summary>
        /// First two namespace components joined by a dot; NamespaceRoot falls back to the library
        /// name while this is empty.
        /// </summary>
        private string namespaceRootComponent;

        /// <summary>
        /// Result of Clone() taken when a preview build starts; the build and every preview file
        /// written by SetDisplayResolution use this object rather than the live definition.
        /// </summary>
        private IViewElementContainerDefinition previewViewElementContainerDefinition;

        /// <summary>
        /// Debounce timer for ScheduleRefreshPreview, created on first use with a 500 ms interval;
        /// RefreshPreview stops it.
        /// </summary>
        private DispatcherTimer refreshPreviewTimer;

        /// <summary>
        /// Resolution the user picked; DisplayResolution only takes this value when
        /// SetDisplayResolution runs.
        /// </summary>
        private ViewResolutionDisplayItem selectedResolution;

        /// <summary>
        /// Delegate list behind LivePreviewUpdateRequested, changed only through the
        /// compare-and-swap loops in the event accessors.
        /// </summary>
        private EventHandler<WebViewNavigationRequestEventArgs> livePreviewUpdateRequested;

        private ICommand deleteBehaviorCommand;

        private DelegateCommand<AddProcessPropertyCommandParameter> addProcessPropertyCommand;

        private DelegateCommand<ViewElementItemContainer> showGroupCommand;

        private DelegateCommand hideGroupCommand;

        private DelegateCommand addBehaviorCommand;

        private DelegateCommand refreshPreviewCommand;

        private DelegateCommand<ProcessEntityDefinitionProperty> editBehaviorCommand;

        private DelegateCommand<ProcessEntityDefinitionProperty> navigateToBehaviorCommand;

        private DelegateCommand<AddViewNodeRequest> addViewNodeFromRequestCommand;

        private DelegateCommand<ViewDiagramNode> toggleCollapsedNodeCommand;

        private DelegateCommand<ProcessEntityDefinitionProperty> processCallGraphCommand;

        /// <summary>
        /// Becomes true after the first successful preview display in RequestPreviewLoad; from then
        /// on a resolution change redraws the preview immediately.
        /// </summary>
        private bool hasInitialPreviewLoaded;

        private ConnectionPointDirection flowDirection;

        private ILibraryDefinition libraryDefinition;

        /// <summary>
        /// Tracks edits to this view model; replaced by SetupChangeMonitor and stopped by
        /// TeardownChangeMonitor.
        /// </summary>
        private ChangeMonitor changeMonitor;

        private IEnumerable<ViewDiagramNode> selectedNodes;

        private Action additionalInitializationAction;

        private Action postLoadViewAction;

        private bool previewLoading;

        private bool isPreviewBuildSuccessful;

        private string propertiesPanelTitle;

        private bool areAllPropertiesExpanded;

        private bool toolboxSubMenuVisible;

        private ObservableCollection<ViewElementItemContainer> subMenuViewElements;

        private string selectedToolboxGroup;

        private ViewElementContainerEditorViewManagerBase viewManager;

        /// <summary>
        /// Diagram that owns the node most recently shown in the properties panel; cut and paste
        /// act on it and do nothing while it is null.
        /// </summary>
        private ViewDiagramModel viewDiagramModel;

        private ViewEditorShapeToolboxItem toolboxItemBeingDragged;

        private IList<ViewResolutionDisplayItem> displayResolutions;

        /// <summary>
        /// Resolution last applied to the preview, as opposed to the one currently selected.
        /// </summary>
        private ViewResolutionDisplayItem displayResolution;

        private IModelDefinition existingModelDefinition;

        private ViewEditorClipboardManager clipboardManager;

        /// <summary>
        /// The constructor builds the shared state in order: the layout cache, the lock, the change
        /// monitor, the clipboard, the resolutions and the event hooks.
        /// </summary>
        protected ViewElementContainerEditorViewModelBase(IView view)
            : base(view)
        {
            this.diagramLayoutHashLookup = new Dictionary<ViewDiagramModel, string>();
            this.lockObject = new object();

            // The change monitor must exist before the MonitorProperties call below runs, so its
            // setup and teardown pair is registered before anything reads ChangeMonitor.
            this.AutoCleanupAction(this.SetupChangeMonitor, this.TeardownChangeMonitor);

            this.activeEditors = new List<NullableWeakReference<IProcessEditorViewModel>>();

            // The clipboard manager gets this editor; PerformPaste and RefreshPreview read its
            // IsPasting state.
            this.ClipboardManager = new ViewEditorClipboardManager(this);

            this.PropertiesPanelTitle = "Properties";

            // Fixed preview sizes in width and height order. For example, picking "Tablet" makes
            // the preview request 768 by 576.
            this.DisplayResolutions = new List<ViewResolutionDisplayItem>
                {
                    new ViewResolutionDisplayItem("Desktop", 1440, 1080),
                    new ViewResolutionDisplayItem("Laptop", 1024, 768),
                    new ViewResolutionDisplayItem("Tablet", 768, 576),
                    new ViewResolutionDisplayItem("Mobile", 420, 630)
                };
            // Selects the first entry, Desktop, and copies it to DisplayResolution so the applied
            // size matches the selection before any preview has loaded.
            this.SelectedResolution = this.DisplayResolutions[0];
            this.DisplayResolution = this.SelectedResolution;

            // Starts as true so HasBuildErrors is false and no error is shown before the first
            // build.
            this.IsPreviewBuildSuccessful = true;

            // Edits to the name, the group name and the namespace extension are reported to the
            // change monitor.
            this.ChangeMonitor.MonitorProperties(
                this,
                model => model.ViewName,
                model => model.ViewGroupName,
                model => model.NamespaceExtension);

            // SetupEvents subscribes to the monitor's ChangeDetected, so this pair is registered
            // after the monitor's own pair.
            this.AutoCleanupAction(this.SetupEvents, this.TeardownEvents);
        }

        /// <summary>
        /// Custom accessors make subscribe and unsubscribe safe to call from several threads
        /// without a lock. OnNavigationRequested invokes the backing field directly.
        /// </summary>
        public event EventHandler<WebViewNavigationRequestEventArgs> LivePreviewUpdateRequested
        {
            add
            {
                // Snapshot of the current delegate list; the loop retries if another thread
                // replaces it first.
                EventHandler<WebViewNavigationRequestEventArgs> handler =
                    this.livePreviewUpdateRequested;
                EventHandler<WebViewNavigationRequestEventArgs> assumedHandler;
                do
                {
                    assumedHandler = handler;
                    EventHandler<WebViewNavigationRequestEventArgs> newHandler =
                        (EventHandler<WebViewNavigationRequestEventArgs>)Delegate.Combine(assumedHandler, value);
                    // CompareExchange writes the combined delegate only if the field still holds
                    // the snapshot. Otherwise it returns the newer value, and the loop combines
                    // again so no concurrent subscriber is lost.
                    handler = Interlocked.CompareExchange(ref this.livePreviewUpdateRequested, newHandler, assumedHandler);
                } while (handler != assumedHandler);
            }

            remove
            {
                EventHandler<WebViewNavigationRequestEventArgs> handler =
                    this.livePreviewUpdateRequested;
                EventHandler<WebViewNavigationRequestEventArgs> assumedHandler;
                do
                {
                    assumedHandler = handler;
                    EventHandler<WebViewNavigationRequestEventArgs> newHandler =
                        (EventHandler<WebViewNavigationRequestEventArgs>)Delegate.Remove(assumedHandler, value);
                    // Same retry scheme as add. Delegate.Remove leaves the list unchanged when the
                    // handler was never added, so the swap still succeeds.
                    handler = Interlocked.CompareExchange(ref this.livePreviewUpdateRequested, newHandler, assumedHandler);
                } while (handler != assumedHandler);
            }
        }

        /// <summary>
        /// Typed as ICommand, though ConfigureCommands assigns a DelegateCommand that takes a
        /// ProcessEntityDefinitionProperty.
        /// </summary>
        public ICommand DeleteBehaviorCommand
        {
            get
            {
                return this.deleteBehaviorCommand;
            }

            set
            {
                // An equal value returns before any notification, so setting the same command
                // twice raises nothing.
                if (Equals(this.deleteBehaviorCommand, value))
                {
                    return;
                }

                this.OnPropertyChanging();

                this.deleteBehaviorCommand = value;

                this.OnPropertyChanged();
            }
        }

        public DelegateCommand<AddProcessPropertyCommandParameter> AddProcessPropertyCommand
        {
            get
            {
                return this.addProcessPropertyCommand;
            }

            set
            {
                this.OnPropertyChanging();

                if (Equals(this.AddProcessPropertyCommand, value))
                {
                    return;
                }

                this.addProcessPropertyCommand = value;

                this.OnPropertyChanged();
            }
        }

        public DelegateCommand<ViewElementItemContainer> ShowGroupCommand
        {
            get
            {
                return this.showGroupCommand;
            }

            set
            {
                this.OnPropertyChanging();

                if (Equals(this.ShowGroupCommand, value))
                {
                    return;
                }

                this.showGroupCommand = value;

                this.OnPropertyChanged();
            }
        }

        public DelegateCommand HideGroupCommand
        {
            get
            {
                return this.hideGroupCommand;
            }

            set
            {
                if (Equals(this.hideGroupCommand, value))
                {
                    return;
                }

                this.OnPropertyChanging();

                this.hideGroupCommand = value;

                this.OnPropertyChanged();
            }
        }

        public DelegateCommand AddBehaviorCommand
        {
            get
            {
                return this.addBehaviorCommand;
            }

            set
            {
                if (Equals(this.addBehaviorCommand, value))
                {
                    return;
                }

                this.OnPropertyChanging();

                this.addBehaviorCommand = value;

                this.OnPropertyChanged();
            }
        }

        public DelegateCommand RefreshPreviewCommand
        {
            get
            {
                return this.refreshPreviewCommand;
            }

            set
            {
                if (Equals(this.refreshPreviewCommand, value))
                {
                    return;
                }

                this.OnPropertyChanging();

                this.refreshPreviewCommand = value;

                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Private setter; the command is assigned once, in ConfigureCommands.
        /// </summary>
        public DelegateCommand<ProcessEntityDefinitionProperty> EditBehaviorCommand
        {
            get
            {
                return this.editBehaviorCommand;
            }

            private set
            {
                this.OnPropertyChanging();

                if (Equals(this.EditBehaviorCommand, value))
                {
                    return;
                }

                this.editBehaviorCommand = value;

                this.OnPropertyChanged();
            }
        }

        public DelegateCommand<ProcessEntityDefinitionProperty> NavigateToBehaviorCommand
        {
            get
            {
                return this.navigateToBehaviorCommand;
            }

            private set
            {
                this.OnPropertyChanging();

                if (Equals(this.NavigateToBehaviorCommand, value))
                {
                    return;
                }

                this.navigateToBehaviorCommand = value;

                this.OnPropertyChanged();
            }
        }

        public DelegateCommand<AddViewNodeRequest> AddViewNodeFromRequestCommand
        {
            get
            {
                return this.addViewNodeFromRequestCommand;
            }

            set
            {
                this.OnPropertyChanging();

                if (Equals(this.AddViewNodeFromRequestCommand, value))
                {
                    return;
                }

                this.addViewNodeFromRequestCommand = value;

                this.OnPropertyChanged();
            }
        }

        public DelegateCommand<ViewDiagramNode> ToggleCollapsedNodeCommand
        {
            get
            {
                return this.toggleCollapsedNodeCommand;
            }

            set
            {
                this.OnPropertyChanging();

                if (Equals(this.ToggleCollapsedNodeCommand, value))
                {
                    return;
                }

                this.toggleCollapsedNodeCommand = value;

                this.OnPropertyChanged();
            }
        }

        public DelegateCommand<ProcessEntityDefinitionProperty> ProcessCallGraphCommand
        {
            get
            {
                return this.processCallGraphCommand;
            }

            set
            {
                this.OnPropertyChanging();

                if (Equals(this.ProcessCallGraphCommand, value))
                {
                    return;
                }

                this.processCallGraphCommand = value;

                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Subclasses override these defaults to hide regions or make the diagram read-only.
        /// </summary>
        public virtual bool HasRegions => true;

        public virtual bool IsDiagramReadOnly => false;

        /// <summary>
        /// Editing starts disabled when the definition reports a missing model, as well as in every
        /// case the base class disables it.
        /// </summary>
        public override bool IsEditDisabledByDefault => this.ViewElementContainerDefinition.IsMissingModel || base.IsEditDisabledByDefault;

        public override string Title => this.EditableComponent.Name;

        /// <summary>
        /// Element packs and other containers share this editor; ModelType tells them apart.
        /// </summary>
        public bool IsElementPack => this.ViewElementContainerDefinition.ModelType == ModelType.ViewElementPack;

        public bool HasInitialPreviewLoaded
        {
            get
            {
                return this.hasInitialPreviewLoaded;
            }

            set
            {
                if (this.hasInitialPreviewLoaded == value)
                {
                    return;
                }

                // IsPreviewRebuildAvailable reads this flag, so its change is announced together
                // with this property's.
                this.OnPropertyChanging(() => this.IsPreviewRebuildAvailable);
                this.OnPropertyChanging();

                this.hasInitialPreviewLoaded = value;

                this.OnPropertyChanged(() => this.IsPreviewRebuildAvailable);
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// True once a preview has loaded. Before that it is true only after a failed build: the
        /// start state (not loaded, successful) gives false, and a failed first build (not loaded,
        /// not successful) gives true.
        /// </summary>
        public bool IsPreviewRebuildAvailable => this.HasInitialPreviewLoaded || (this.HasInitialPreviewLoaded == false && this.IsPreviewBuildSuccessful == false);

        public string DefaultContentPath => this.ProjectDefinition.DisplaySettings.DefaultContentPath;

        /// <summary>
        /// Builds a new collection sorted by name on every read, so raising PropertyChanged for
        /// Behaviors, as Save and HandleBehaviorAddedOrUpdated do, is what makes bindings fetch the
        /// current list.
        /// </summary>
        public ObservableCollection<ProcessEntityDefinitionProperty> Behaviors =>
            this.ViewElementContainerDefinition.ProcessProperties
                .OrderBy(property => property.Name)
                .ToObservable();

        [UsedImplicitly]
        public ConnectionPointDirection FlowDirection
        {
            get
            {
                return this.flowDirection;
            }

            set
            {
                if (this.flowDirection == value)
                {
                    return;
                }

                this.OnPropertyChanging();

                this.flowDirection = value;

                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Always reads the process-wide current project rather than a stored reference.
        /// </summary>
        public IProjectDefinition ProjectDefinition => MiriRa.Project.ProjectDefinition.Current;

        public ILibraryDefinition LibraryDefinition
        {
            get
            {
                return this.libraryDefinition;
            }

            set
            {
                if (Equals(this.libraryDefinition, value))
                {
                    return;
                }

                // NamespaceRoot falls back to the library name and DisplayNamespaceRoot mirrors
                // it, so both are announced along with LibraryDefinition.
                this.OnPropertyChanging(() => this.NamespaceRoot);
                this.OnPropertyChanging(() => this.DisplayNamespaceRoot);
                this.OnPropertyChanging();

                this.libraryDefinition = value;

                this.OnPropertyChanged(() => this.NamespaceRoot);
                this.OnPropertyChanged(() => this.DisplayNamespaceRoot);
                this.OnPropertyChanged();
            }
        }

        public ObservableCollection<ViewElementItemContainer> AvailableViewElements =>
            this.availableViewElements ?? (this.availableViewElements = new ObservableCollection<ViewElementItemContainer>());

        /// <summary>
        /// The name lives on EditableComponent, not in a field here, and changing it re-evaluates
        /// whether Save can run.
        /// </summary>
        public string ViewName
        {
            get
            {
                return this.EditableComponent.Name;
            }

            set
            {
                this.OnPropertyChanging();

                if (string.Equals(this.ViewName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.EditableComponent.Name = value;
                this.SaveCommand.RaiseCanExecuteChanged();

                this.OnPropertyChanged();
            }
        }

        public string ViewGroupName
        {
            get
            {
                return this.ViewElementContainerDefinition.GroupName;
            }

            set
            {
                this.OnPropertyChanging();

                if (string.Equals(this.ViewGroupName, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Order matters here. UpdateNamespace (from the subclass) rebuilds the
                // definition's namespace from the new group, then SplitNamespace reads that
                // namespace back into the root and extension fields.
                this.ViewElementContainerDefinition.GroupName = value;

                this.UpdateNamespace();
                this.SplitNamespace();

                this.OnPropertyChanged();
            }
        }

        public string NamespaceRoot
        {
            get
            {
                // Fills in the library name the first time the root is read while it is empty. It
                // writes the field directly, so no change notification is raised for this fill.
                if (this.namespaceRootComponent.IsEmpty() && this.LibraryDefinition != null)
                {
                    this.namespaceRootComponent = this.LibraryDefinition.Name;
                }

                return this.namespaceRootComponent;
            }

            set
            {
                if (string.Equals(this.namespaceRootComponent, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging(() => this.DisplayNamespaceRoot);
                this.OnPropertyChanging();

                this.namespaceRootComponent = value;

                this.OnPropertyChanged(() => this.DisplayNamespaceRoot);
                this.OnPropertyChanged();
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
                if (string.Equals(this.namespaceExtension, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging();

                this.namespaceExtension = value;

                this.OnPropertyChanged();

                // Rebuilds the definition's namespace by plain concatenation, so the extension
                // must carry its own leading dot. For example, root "Lib.Views" and extension
                // ".Orders" give "Lib.Views.Orders".
                this.ViewElementContainerDefinition.Namespace = new NamespaceInfo(this.NamespaceRoot + this.namespaceExtension, this.LibraryDefinition);

                this.SaveCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Alias of NamespaceRoot; setters that change the root also announce this name.
        /// </summary>
        public string DisplayNamespaceRoot => this.NamespaceRoot;

        public ChangeMonitor ChangeMonitor
        {
            get
            {
                return this.changeMonitor;
            }

            set
            {
                if (Equals(this.changeMonitor, value))
                {
                    return;
                }

                this.OnPropertyChanging();

                this.changeMonitor = value;

                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Changes to this property are handled in PropertyChangedHandler, which resets the panel
        /// title and opens the editor for the first selected node.
        /// </summary>
        public IEnumerable<ViewDiagramNode> SelectedNodes
        {
            get
            {
                return this.selectedNodes;
            }

            set
            {
                this.OnPropertyChanging();

                if (Equals(this.SelectedNodes, value))
                {
                    return;
                }

                this.selectedNodes = value;

                this.OnPropertyChanged();
            }
        }

        public Action AdditionalInitializationAction
        {
            get
            {
                return this.additionalInitializationAction;
            }

            set
            {
                if (Equals(this.additionalInitializationAction, value))
                {
                    return;
                }

                this.OnPropertyChanging();

                this.additionalInitializationAction = value;

                this.OnPropertyChanged();
            }
        }

        public Action PostLoadViewAction
        {
            get
            {
                return this.postLoadViewAction;
            }

            set
            {
                if (Equals(this.postLoadViewAction, value))
                {
                    return;
                }

                this.OnPropertyChanging();

                this.postLoadViewAction = value;

                this.OnPropertyChanged();
            }
        }

        public bool PreviewLoading
        {
            get
            {
                return this.previewLoading;
            }

            set
            {
                if (this.previewLoading == value)
                {
                    return;
                }

                // HasBuildErrors depends on this flag, so its change is announced alongside.
                this.OnPropertyChanging(() => this.HasBuildErrors);
                this.OnPropertyChanging();

                this.previewLoading = value;

                this.OnPropertyChanged(() => this.HasBuildErrors);
                this.OnPropertyChanged();
            }
        }

        public bool IsPreviewBuildSuccessful
        {
            get
            {
                return this.isPreviewBuildSuccessful;
            }

            // Only the preview build path writes this flag; each change also announces the two
            // properties computed from it.
            private set
            {
                if (this.isPreviewBuildSuccessful == value)
                {
                    return;
                }

                this.OnPropertyChanging(() => this.IsPreviewRebuildAvailable);
                this.OnPropertyChanging(() => this.HasBuildErrors);
                this.OnPropertyChanging();

                this.isPreviewBuildSuccessful = value;

                this.OnPropertyChanged(() => this.IsPreviewRebuildAvailable);
                this.OnPropertyChanged(() => this.HasBuildErrors);
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Errors are shown only once loading has ended, so a build that is still running never
        /// shows as failed.
        /// </summary>
        public bool HasBuildErrors => this.IsPreviewBuildSuccessful == false && this.PreviewLoading == false;

        public string PropertiesPanelTitle
        {
            get
            {
                return this.propertiesPanelTitle;
            }

            set
            {
                if (string.Equals(this.propertiesPanelTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging();

                this.propertiesPanelTitle = value;

                this.OnPropertyChanged();
            }
        }

        public bool AreAllPropertiesExpanded
        {
            get
            {
                return this.areAllPropertiesExpanded;
            }

            set
            {
                if (this.areAllPropertiesExpanded == value)
                {
                    return;
                }

                this.OnPropertyChanging();

                this.areAllPropertiesExpanded = value;

                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// The saved user setting follows every actual change. When InitializeModel loads true from
        /// settings, this setter writes that same value back.
        /// </summary>
        public bool IsPreviewAutoRefreshed
        {
            get
            {
                return this.automaticallyRefreshView;
            }

            set
            {
                if (this.automaticallyRefreshView == value)
                {
                    return;
                }

                this.OnPropertyChanging();

                this.automaticallyRefreshView = value;

                this.OnPropertyChanged();

                // Persisted after the change notification, so listeners already see the new value
                // when the setting is stored.
                this.UpdateAutoRefreshPreviewSetting();
            }
        }

        /// <summary>
        /// Creates a new handler on each read, bound to the project's current default content path.
        /// </summary>
        public ICefRequestHandler RequestHandler => new PreviewRequestHandler(this.DefaultContentPath);

        public bool ToolboxSubMenuVisible
        {
            get
            {
                return this.toolboxSubMenuVisible;
            }

            set
            {
                if (this.toolboxSubMenuVisible == value)
                {
                    return;
                }

                this.OnPropertyChanging();

                this.toolboxSubMenuVisible = value;

                this.OnPropertyChanged();
            }
        }

        public ObservableCollection<ViewElementItemContainer> SubMenuViewElements
        {
            get
            {
                return this.subMenuViewElements;
            }

            set
            {
                this.OnPropertyChanging();

                if (Equals(this.SubMenuViewElements, value))
                {
                    return;
                }

                this.subMenuViewElements = value;

                this.OnPropertyChanged();
            }
        }

        public string SelectedToolboxGroup
        {
            get
            {
                return this.selectedToolboxGroup;
            }

            set
            {
                if (string.Equals(this.selectedToolboxGroup, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging();

                this.selectedToolboxGroup = value;

                this.OnPropertyChanged();
            }
        }

        public ViewElementContainerEditorViewManagerBase ViewManager
        {
            get
            {
                return this.viewManager;
            }

            set
            {
                if (Equals(this.viewManager, value))
                {
                    return;
                }

                this.OnPropertyChanging();

                this.viewManager = value;

                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Casts EditableComponent on each read; an editable component of any other type makes this
        /// throw InvalidCastException.
        /// </summary>
        public IViewElementContainerDefinition ViewElementContainerDefinition => (IViewElementContainerDefinition)this.EditableComponent;

        public ViewDiagramModel CurrentDiagramModel
        {
            get
            {
                return this.viewDiagramModel;
            }

            set
            {
                if (Equals(this.viewDiagramModel, value))
                {
                    return;
                }

                this.OnPropertyChanging();

                this.viewDiagramModel = value;

                this.OnPropertyChanged();
            }
        }

        public ViewEditorShapeToolboxItem ToolboxItemBeingDragged
        {
            get
            {
                return this.toolboxItemBeingDragged;
            }

            set
            {
                if (Equals(this.toolboxItemBeingDragged, value))
                {
                    return;
                }

                this.OnPropertyChanging();

                this.toolboxItemBeingDragged = value;

                this.OnPropertyChanged();
            }
        }

        public IList<ViewResolutionDisplayItem> DisplayResolutions
        {
            get
            {
                return this.displayResolutions;
            }

            set
            {
                this.OnPropertyChanging();

                if (Equals(this.DisplayResolutions, value))
                {
                    return;
                }

                this.displayResolutions = value;

                this.OnPropertyChanged();
            }
        }

        public ViewResolutionDisplayItem SelectedResolution
        {
            get
            {
                return this.selectedResolution;
            }

            set
            {
                if (Equals(this.selectedResolution, value))
                {
                    return;
                }

                this.OnPropertyChanging();

                this.selectedResolution = value;

                this.OnPropertyChanged();

                // Before the first preview has loaded, only the selection is stored, and
                // RequestPreviewLoad applies it later through SetDisplayResolution. After that,
                // the preview is redrawn at once.
                if (this.HasInitialPreviewLoaded)
                {
                    this.SetDisplayResolution();
                }
            }
        }

        public ViewResolutionDisplayItem DisplayResolution
        {
            get
            {
                return this.displayResolution;
            }

            set
            {
                if (Equals(this.displayResolution, value))
                {
                    return;
                }

                this.OnPropertyChanging();

                this.displayResolution = value;

                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Protected internal, so types in this assembly can read and replace it as well as
        /// subclasses.
        /// </summary>
        protected internal IModelDefinition ExistingModelDefinition
        {
            get
            {
                return this.existingModelDefinition;
            }

            set
            {
                if (Equals(this.existingModelDefinition, value))
                {
                    return;
                }

                this.OnPropertyChanging();

                this.existingModelDefinition = value;

                this.OnPropertyChanged();
            }
        }

        protected Dictionary<ViewDiagramModel, string> DiagramLayoutHashLookup => this.diagramLayoutHashLookup;

        protected ViewEditorClipboardManager ClipboardManager
        {
            get
            {
                return this.clipboardManager;
            }

            set
            {
                if (Equals(this.clipboardManager, value))
                {
                    return;
                }

                this.OnPropertyChanging();

                this.clipboardManager = value;

                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Every preview loader and writer call passes this token, so build, retrieve and cleanup
        /// all refer to the same content for this editor instance.
        /// </summary>
        protected string PreviewIdentityToken => Convert.ToString(this.GetHashCode());

        /// <summary>
        /// Removes this editor's preview content from the loader service, under the lock so
        /// disposal and a finishing background load do not clean up at the same time.
        /// </summary>
        public void CleanupPreviewContent()
        {
            lock (this.lockObject)
            {
                PreviewContentLoaderService.Current.CleanupPreviewContent(
                    this.ViewElementContainerDefinition,
                    this.ProjectDefinition,
                    this.PreviewIdentityToken);
            }
        }

        /// <summary>
        /// Nodes are matched by Id, so the view manager can select its own element for a diagram
        /// node.
        /// </summary>
        public void SelectNode(ViewDiagramNode diagramNode)
        {
            this.ViewManager.SelectNode(
                element => element.Id == diagramNode.Id);
        }

        /// <summary>
        /// Tries to attach childNode under targetNode. If the child type fits but the connection is
        /// refused, the child is removed, because callers such as AddViewNodeFromRequestCommand add
        /// it to the diagram first. If the type does not fit as a child, it falls back to inserting
        /// the node as a sibling after the target.
        /// </summary>
        public void AddChildToNode(ViewDiagramModel viewDiagramModel, ViewDiagramNode targetNode, ViewDiagramNode childNode)
        {
            if (targetNode.IsCompatibleChildNode(childNode, this.OperatingContext))
            {
                if (targetNode.CanConnectNode(childNode, this.OperatingContext))
                {
                    // The target is expanded so the new child is visible after it is connected.
                    if (targetNode.IsCollapsed)
                    {
                        targetNode.IsCollapsed = false;
                    }

                    // Places the child 40 to the right of the target and 20 below the target's
                    // bounding rectangle. For example, target X 50 and bottom 85 give a child at
                    // (90, 105), sized like the target.
                    Point childNodePosition = new Point(targetNode.BoundingRectangle.X + 40, targetNode.BoundingRectangle.Bottom + 20);
                    childNode.Bounds = new Rect(childNodePosition, targetNode.Bounds.Size);

                    viewDiagramModel.ConnectNodes(targetNode, childNode);
                    this.AutoRefreshPreview();

                    // Selecting the new child moves the properties panel to it through the
                    // SelectedNodes handling.
                    this.ViewManager.SelectNode(
                        viewElement => viewElement.Id == childNode.Id);
                }
                else
                {
                    viewDiagramModel.RemoveNode(childNode);
                }
            }
            else
            {
                this.InsertChildAfterNode(viewDiagramModel, targetNode, childNode);
            }
        }

        /// <summary>
        /// Adds childNode as a sibling after targetNode by connecting it to the target's first
        /// inbound node, its parent. When the child does fit under the target, this method does
        /// nothing, since AddChildToNode covers that case.
        /// </summary>
        public void InsertChildAfterNode(ViewDiagramModel viewDiagramModel, ViewDiagramNode targetNode, ViewDiagramNode childNode)
        {
            if (targetNode.IsCompatibleChildNode(childNode, this.OperatingContext) == false)
            {
                ViewDiagramNode previousNode = targetNode.InboundConnectedNodes.FirstOrDefault();
                // Without a parent, or when the parent refuses the child, the child is removed
                // from the diagram so no unconnected node is left behind.
                if (previousNode != null && previousNode.CanConnectNode(childNode, this.OperatingContext))
                {
                    if (previousNode.IsCollapsed)
                    {
                        previousNode.IsCollapsed = false;
                    }

                    // Placed at the target's X, right at the bottom of the target's bounding
                    // rectangle; the next ArrangeDiagram adjusts the spacing.
                    Point childNodePosition = new Point(targetNode.BoundingRectangle.X, targetNode.BoundingRectangle.Bottom);
                    childNode.Bounds = new Rect(childNodePosition, targetNode.Bounds.Size);

                    viewDiagramModel.ConnectNodes(previousNode, childNode);
                    this.AutoRefreshPreview();

                    this.ViewManager.SelectNode(
                        element => element.Id == childNode.Id);
                }
                else
                {
                    viewDiagramModel.RemoveNode(childNode);
                }
            }
        }

        /// <summary>
        /// Delays arranging until about 200 ms after the last call and until the left mouse button
        /// is up, so a drag in progress is not re-laid out. Each call restarts the countdown.
        /// </summary>
        public void BeginArrangeDiagram()
        {
            if (this.arrangeDiagramTimer == null)
            {
                this.arrangeDiagramTimer = this.Dispatcher.CreateTimer(
                    200,
                    () =>
                    {
                        // While the button is still pressed the timer keeps running, so the check
                        // repeats on each tick until it is released.
                        if (Mouse.PrimaryDevice.LeftButton == MouseButtonState.Released)
                        {
                            this.arrangeDiagramTimer.Stop();
                            this.ArrangeAllDiagrams();
                        }
                    },
                    true);
            }

            this.arrangeDiagramTimer.Stop();
            this.arrangeDiagramTimer.Start();
        }

        /// <summary>
        /// Debounces preview rebuilds. Every call within 500 ms restarts the countdown, so a burst
        /// of field edits leads to a single AutoRefreshPreview. Nothing is scheduled while a
        /// preview is loading.
        /// </summary>
        public void ScheduleRefreshPreview()
        {
            if (this.PreviewLoading == false)
            {
                if (this.refreshPreviewTimer == null)
                {
                    this.refreshPreviewTimer = this.Dispatcher.CreateTimer(
                        500,
                        this.AutoRefreshPreview,
                        false);
                }

                this.refreshPreviewTimer.Stop();
                this.refreshPreviewTimer.Start();
            }
        }

        /// <summary>
        /// Adds default behavior steps only for processes classified as reading from or writing to
        /// an entity. The builder gets the definition's field value providers that are diagram
        /// nodes.
        /// </summary>
        public void BuildDefaultViewBehaviorProcessDiagram(
            IProcessDefinition processDefinition,
            ViewElementDisplayField viewElementDisplayField,
            IViewElementPropertiesEditorViewModel propertiesEditorViewModel)
        {
            // Other classifications leave the process untouched.
            if (processDefinition.Classification.HasAnyFlag(ProcessClassificationType.WriteToEntity, ProcessClassificationType.ReadFromEntity))
            {
                new EventHandlerDefaultBehaviorBuilder(
                        ViewElementContainerDefinition.RetrieveFieldValueProviders(true).OfType<ViewDiagramNode>(),
                        viewElementDisplayField,
                        propertiesEditorViewModel)
                    .BuildBehavior(processDefinition, this.OperatingContext);
            }
        }

        public void CopySelectedNodes()
        {
            // Only nodes that allow copy and paste are put on the clipboard; with none of them
            // selected, nothing happens.
            var nodes = this.SelectedNodes
                .Where(node => node.CanCopyPaste)
                .ToList();
            if (nodes.Count > 0)
            {
                this.ClipboardManager.CopySelectedNodes(nodes, ClipboardOperation.Copy, this.EditableComponent);
            }
        }

        /// <summary>
        /// Cut copies the nodes with the Cut operation first, then removes them through the
        /// diagram's node remover. Copy first, then remove, so the clipboard gets the nodes before
        /// they leave the diagram.
        /// </summary>
        public void CutSelectedNodes()
        {
            if (this.CurrentDiagramModel != null)
            {
                var nodes = this.SelectedNodes
                    .Where(node => node.CanCopyPaste)
                    .ToList();
                if (nodes.Count > 0)
                {
                    this.ClipboardManager.CopySelectedNodes(nodes, ClipboardOperation.Cut, this.EditableComponent);
                    this.CurrentDiagramModel.NodeRemover.RemoveNodes(this.CurrentDiagramModel, nodes.Cast<IDiagramNode>().ToList());
                }
            }
        }

        public void PerformPaste()
        {
            if (this.CurrentDiagramModel != null)
            {
                // Pastes relative to the first selected node, or with null when there is no
                // selection, and keeps only the results that are view diagram nodes.
                var pastedNodes = this.ClipboardManager.PasteNodes(this.SelectedNodes.IfNotNull(nodes => nodes.FirstOrDefault()), this.CurrentDiagramModel).OfType<ViewDiagramNode>().ToList();
                if (pastedNodes.Any())
                {
                    this.AutoRefreshPreview();
                    // Selection of the first pasted node is queued on the dispatcher, so it runs
                    // after the current work on the UI thread.
                    this.Dispatcher.QueueAction(() =>
                        {
                            this.ViewManager.SelectNode(node => node.Id == pastedNodes.First().Id);
                        });
                }
            }
        }

        /// <summary>
        /// After base initialization, fills the toolbox and restores the auto-refresh choice from
        /// user settings.
        /// </summary>
        public override void InitializeModel(NavigationContext navigationContext)
        {
            base.InitializeModel(navigationContext);

            this.PopulateAvailableViewElements();

            this.IsPreviewAutoRefreshed = UserSettings.Current.GetAutoRefreshViewPreview();
        }

        public override void Dispose()
        {
            // Closes any open properties editor before the base disposal runs.
            this.ClearPropertiesPanel();

            // While a preview load is in flight, cleanup is left to RequestPreviewLoad, which sees
            // IsDisposed when the load finishes and removes the content itself.
            if (!this.PreviewLoading)
            {
                this.CleanupActions.Add(this.CleanupPreviewContent);
            }

            base.Dispose();
        }

        /// <summary>
        /// Saves, then re-announces Behaviors so the sorted list is read again from the definition.
        /// </summary>
        public void Save()
        {
            this.ExecuteSaveCommand();
            this.OnPropertyChanged(nameof(this.Behaviors));
        }

        public void UpdateAutoRefreshPreviewSetting()
        {
            UserSettings.Current.SetAutoRefreshViewPreviewSetting(this.IsPreviewAutoRefreshed);
        }

        public abstract bool SupportsGroupName { get; }

        public abstract string EnterNameWatermark { get; }

        public abstract IEnumerable<ViewDiagramNode> AllDiagramNodes { get; }

        public abstract void NavigateToTagView();

        /// <summary>
        /// Implemented by subclasses; BeginArrangeDiagram's timer calls it once the mouse button is
        /// released.
        /// </summary>
        public abstract void ArrangeAllDiagrams(bool affectsPreview = true);

        /// <summary>
        /// Called by the ViewGroupName setter before SplitNamespace, so it must update
        /// ViewElementContainerDefinition.Namespace.
        /// </summary>
        protected abstract void UpdateNamespace();

        /// <summary>
        /// Starts a preview rebuild unless one is already loading or a paste is in progress.
        /// LoadPreviewContent runs in the background, then RequestPreviewLoad runs to display the
        /// result, and an exception marks the build failed and ends loading.
        /// </summary>
        internal void RefreshPreview()
        {
            if (this.PreviewLoading == false && this.ClipboardManager.IsPasting == false)
            {
                this.PreviewLoading = true;
                // Stops any pending debounced refresh, so this rebuild replaces it.
                this.refreshPreviewTimer?.Stop();

                BackgroundTaskUtil.ExecuteAsync(
                    this.LoadPreviewContent,
                    this.RequestPreviewLoad,
                    exception =>
                        {
                            this.IsPreviewBuildSuccessful = false;
                            this.PreviewLoading = false;
                        });
            }
        }

        internal void AutoRefreshPreview()
        {
            if (this.IsPreviewAutoRefreshed)
            {
                this.RefreshPreview();
            }
        }

        /// <summary>
        /// Splits the definition's namespace into the first two components (the root) and the rest
        /// (the extension, each part prefixed by a dot). For example, "A.B.C.D" gives root "A.B"
        /// and extension ".C.D". It writes the fields directly and raises no notifications.
        /// </summary>
        protected void SplitNamespace()
        {
            this.namespaceRootComponent = string.Empty;
            this.namespaceExtension = string.Empty;

            NamespaceInfo ns = this.ViewElementContainerDefinition.Namespace;
            for (int x = 0; x < ns.Components.Count(); x++)
            {
                if (x < 2)
                {
                    // The first component gets no leading dot; the second is joined to it with
                    // one.
                    this.namespaceRootComponent += (this.namespaceRootComponent.IsEmpty() ? string.Empty : ".") + ns.Components[x];
                }
                else
                {
                    this.namespaceExtension += "." + ns.Components[x];
                }
            }
        }

        /// <summary>
        /// Rebuilds the toolbox only when the definition service has changed since the last fill.
        /// Uncategorized elements appear individually, each category becomes one group entry, and
        /// an "Element Pack" entry is added; all entries are then sorted by DisplayName.
        /// </summary>
        protected void PopulateAvailableViewElements()
        {
            if (this.availableViewElementsLastUpdate < ViewElementDefinitionService.Current.LastUpdateTimestamp)
            {
                var viewElements = new List<ViewElementItemContainer>();
                // System elements are excluded. A missing category or a null tag name both map to
                // the empty key.
                var groups = ViewElementDefinitionService.Current.RetrieveDefinitions(this.OperatingContext)
                    .Where(viewElement => !viewElement.IsSystemElement)
                    .GroupBy(viewElement => viewElement.Category.IfNotNull(tag => tag.TagName ?? string.Empty, string.Empty)).ToDictionary(grouping => grouping.Key, grouping => (IEnumerable<IViewElementDefinition>)grouping);
                foreach (KeyValuePair<string, IEnumerable<IViewElementDefinition>> group in groups)
                {
                    if (group.Key == string.Empty)
                    {
                        viewElements.AddRange(
                            group.Value.Select(viewElement => new ViewElementItemContainer(viewElement)));
                    }
                    else
                    {
                        viewElements.Add(new ViewElementItemContainer(group.Key, group.Value));
                    }
                }

                // The element pack entry uses the library definition of the first container that
                // has one.
                viewElements.Add(new ViewElementItemContainer(
                    "Element Pack",
                    viewElements.Where(items => items.LibraryDefinition != null)
                        .Select(items => items.LibraryDefinition)
                        .First()));

                // The existing collection is cleared and refilled rather than replaced, so the
                // bound toolbox keeps the same instance.
                this.AvailableViewElements.Clear();
                this.AvailableViewElements.AddRange(viewElements.OrderBy(element => element.DisplayName));
                this.availableViewElementsLastUpdate = ViewElementDefinitionService.Current.LastUpdateTimestamp;
            }
        }

        /// <summary>
        /// Creates every command this editor exposes; the later commands call the diagram,
        /// navigation and preview methods above.
        /// </summary>
        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();

            // Opens a new process editor for this container and gives it an initialization action
            // that builds a fresh behavior.
            this.AddBehaviorCommand = new DelegateCommand(
                () =>
                    {
                        NavigationService.Current.NavigateTo<ProcessEditorNavigationParameters, IProcessEditorViewModel>(
                            RegionNames.PrimaryWorkSpace,
                            new ProcessEditorNavigationParameters(this.Id),
                            processEditorViewModel =>
                                {
                                    processEditorViewModel.AdditionalInitializationAction = () => new BehaviorBuilder(processEditorViewModel).BuildBehavior();
                                });
                    },
                () => !this.HasNeverBeenSaved);

            // Adds a node described by the request. A diagram-model parent gets a new unconnected
            // root node. A node parent gets the new node added to the current diagram first, then
            // attached by AddChildToNode, which removes it again if it cannot connect. A null
            // request does nothing.
            this.AddViewNodeFromRequestCommand = new DelegateCommand<AddViewNodeRequest>(
                (request) =>
                {
                    if (request != null)
                    {
                        var newNode = this.CreateNewViewDiagramNode(request);

                        var diagramModel = request.ParentContainer as ViewDiagramModel;
                        if (diagramModel != null)
                        {
                            this.AddDisconnectedNodeToDiagram(diagramModel, newNode);
                            return;
                        }

                        var parentNode = request.ParentContainer as ViewDiagramNode;
                        if (parentNode != null)
                        {
                            this.CurrentDiagramModel.Nodes.Add(newNode);
                            this.AddChildToNode(this.CurrentDiagramModel, parentNode, newNode);
                        }
                    }
                });

            this.RefreshPreviewCommand = new DelegateCommand(() => this.RefreshPreview());

            // Non-local behaviors open an editor that works from the behavior's process. If a
            // tracked editor already edits that process, its process id is passed; otherwise null
            // is passed. Local behaviors open directly by their process id.
            this.EditBehaviorCommand = new DelegateCommand<ProcessEntityDefinitionProperty>(
                (property) =>
                    {
                        if (property.IsLocalImplementation == false)
                        {
                            var identifier = this.activeEditors.Select(reference => reference.Target).FirstOrDefault(viewModel =>
                                viewModel != null && viewModel.ProcessDefinition.Id == property.ProcessDefinition.Id)
                                .IfNotNull(viewModel => viewModel.ProcessDefinition.Id);
                            NavigationService.Current.NavigateTo<ProcessEditorNavigationParameters, IProcessEditorViewModel>(
                                RegionNames.PrimaryWorkSpace,
                                new ProcessEditorNavigationParameters(this.Id, identifier),
                                viewModel =>
                                    {
                                        // The opened editor is tracked weakly, so a later edit of
                                        // the same behavior can find it without keeping it alive.
                                        this.activeEditors.Add(new NullableWeakReference<IProcessEditorViewModel>(viewModel));
                                        viewModel.AdditionalInitializationAction = () =>
                                            {
                                                // Runs when the new editor initializes: its base
                                                // process is the unwrapped behavior process and its
                                                // name matches that process.
                                                viewModel.BaseProcess = property.ProcessDefinition.Unwrap();
                                                viewModel.ProcessName = property.ProcessDefinition.Name;
                                            };
                                    });
                            return;
                        }

                        NavigationService.Current.NavigateTo<ProcessEditorNavigationParameters, IProcessEditorViewModel>(
                            RegionNames.PrimaryWorkSpace,
                            new ProcessEditorNavigationParameters(this.Id, property.ProcessDefinition.Id));
                    });

            // Non-local behaviors navigate straight to their process by the container and process
            // ids; local behaviors use the same path as EditBehaviorCommand.
            this.NavigateToBehaviorCommand = new DelegateCommand<ProcessEntityDefinitionProperty>(
                (property) =>
                {
                    if (property.IsLocalImplementation == false)
                    {
                        NavigationService.Current.NavigateTo<ProcessEditorNavigationParameters, IProcessEditorViewModel>(
                            RegionNames.PrimaryWorkSpace,
                            new ProcessEditorNavigationParameters(this.ViewElementContainerDefinition.Id, property.ProcessDefinition.Id));
                        return;
                    }

                    this.EditBehaviorCommand.Execute(property);
                });

            // Flips collapse state and re-lays out the node's diagram without triggering a preview
            // rebuild, since collapsing only affects the diagram.
            this.ToggleCollapsedNodeCommand = new DelegateCommand<ViewDiagramNode>(
                node =>
                {
                    node.IsCollapsed = !node.IsCollapsed;
                    this.ArrangeDiagram(node.DiagramModel, false);
                });

            this.DeleteBehaviorCommand = new DelegateCommand<ProcessEntityDefinitionProperty>(
                (o) =>
                {
                    // Reads the version control status of the behavior's process; the Pending flag
                    // decides whether unsaved changes would be lost.
                    bool hasPendingChanges = ProjectLocationService.Current.GetVersionControlStatusInfo(
                        this.ProjectDefinition,
                        o.ProcessDefinition)
                        .VersionControlStatus.HasFlag(VersionControlStatus.Pending);

                    // Asks for confirmation when the project is on the local file system or when
                    // the behavior has pending changes. The pending-changes text takes precedence,
                    // and anything else is deleted without asking.
                    if (this.ProjectDefinition.LocationDco.LocationType == LocationType.LocalFileSystem || hasPendingChanges)
                    {
                        ConfirmationDialogService.Current.Show(
                            ConfirmationType.Warning,
                            "Are you sure you want to delete this behavior?",
                            hasPendingChanges ? "This behavior has pending changes which will be lost." : "Deleting a behavior in a local project cannot be undone.",
                            confirmationResult =>
                            {
                                if (confirmationResult.ConfirmationResultType == ConfirmationResultType.Confirm)
                                {
                                    this.PerformDeleteBehavior(o);
                                }
                            });
                    }
                    else
                    {
                        this.PerformDeleteBehavior(o);
                    }
                },
                property => this.IsLocked == false);

            // Opens the toolbox submenu for a group, with its children sorted by display name and
            // the group name as the heading.
            this.ShowGroupCommand = new DelegateCommand<ViewElementItemContainer>(o =>
                {
                    this.SubMenuViewElements = o.Children.OrderBy(item => item.DisplayName).ToObservable();
                    this.SelectedToolboxGroup = o.DisplayName;
                    this.ToolboxSubMenuVisible = true;
                });

            this.HideGroupCommand = new DelegateCommand(() => this.ToolboxSubMenuVisible = false);

            // Opens the process explorer for the behavior's process.
            this.ProcessCallGraphCommand = new DelegateCommand<ProcessEntityDefinitionProperty>(property =>
                NavigationService.Current.NavigateTo<ProcessExplorerNavigationParameters, IProcessExplorerViewModel>(RegionNames.PrimaryWorkSpace, new ProcessExplorerNavigationParameters(property.ProcessDefinition.Id)));
        }

        /// <summary>
        /// Subscribes to behavior added, deleted and updated events. Each subscription is paired
        /// with its unsubscription for cleanup, and all three end in HandleBehaviorAddedOrUpdated.
        /// </summary>
        protected override void ConfigureEvents()
        {
            base.ConfigureEvents();
            this.AutoCleanupAction(
                () => CompositeEventBase<BehaviorAddedEvent, BehaviorAddedEventData>.SubscribeUsing(
                    o => this.HandleBehaviorAdded(o)),
                CompositeEventBase<BehaviorAddedEvent, BehaviorAddedEventData>.UnsubscribeFrom);
            this.AutoCleanupAction(
                () => CompositeEventBase<BehaviorDeletedEvent, BehaviorDeletedEventData>.SubscribeUsing(
                    o => this.HandleBehaviorDeleted(o)),
                CompositeEventBase<BehaviorDeletedEvent, BehaviorDeletedEventData>.UnsubscribeFrom);
            this.AutoCleanupAction(
                () => CompositeEventBase<BehaviorUpdatedEvent, BehaviorUpdatedEventData>.SubscribeUsing(
                    o => this.HandleBehaviorUpdated(o)),
                CompositeEventBase<BehaviorUpdatedEvent, BehaviorUpdatedEventData>.UnsubscribeFrom);
        }

        /// <summary>
        /// Prepares a freshly loaded diagram. Every node is collapsed and resized to 290 by 35, and
        /// root nodes are moved to X 50 with the topmost at Y 50, keeping their vertical spacing.
        /// The diagram is then arranged without a preview refresh.
        /// </summary>
        protected void InitializeDiagramLayout(ViewDiagramModel viewDiagramModel)
        {
            foreach (ViewDiagramNode node in viewDiagramModel.ViewDiagramNodes)
            {
                node.IsCollapsed = true;
            }

            foreach (ViewDiagramNode node in viewDiagramModel.Nodes.OfType<ViewDiagramNode>())
            {
                node.Bounds = new Rect(node.Bounds.Location, new Size(290, 35));
            }

            List<ViewDiagramNode> rootLevelNodes = viewDiagramModel.RootLevelNodes.OrderBy(node => node.Bounds.Y).ToList();

            ViewDiagramNode topNode = rootLevelNodes.FirstOrDefault();
            if (topNode != null)
            {
                // For example, roots at Y 120 and 200 give an offset of -70, so they move to 50
                // and 130.
                double verticalOffset = 50 - topNode.Bounds.Y;
                foreach (ViewDiagramNode node in rootLevelNodes)
                {
                    node.Bounds = new Rect(new Point(50, node.Bounds.Y + verticalOffset), node.Bounds.Size);
                }
            }

            this.ArrangeDiagram(viewDiagramModel, false);
        }

        protected virtual void OnNavigationRequested(WebViewNavigationRequestEventArgs eventArgs)
        {
            this.livePreviewUpdateRequested?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Handles only changes to SelectedNodes. It resets the panel title, clears the panel when
        /// the first selected node is null, and opens the view element editor or the element pack
        /// details depending on the first node's type. Both type checks run, so a node of both
        /// types gets both.
        /// </summary>
        protected override void PropertyChangedHandler(object sender, PropertyChangedEventArgs eventArgs)
        {
            base.PropertyChangedHandler(sender, eventArgs);

            if (eventArgs.WasRaisedForProperty(nameof(this.SelectedNodes)))
            {
                this.PropertiesPanelTitle = "Properties";
                if (this.SelectedNodes != null)
                {
                    ViewDiagramNode node = this.SelectedNodes.FirstOrDefault();
                    if (node == null)
                    {
                        this.ClearPropertiesPanel();
                    }

                    var viewElementItem = node as IViewElementFieldValueProvider;
                    if (viewElementItem != null)
                    {
                        this.ShowViewElementEditor(viewElementItem);
                    }

                    var elementPack = node as ViewElementPackDiagramNode;
                    if (elementPack != null)
                    {
                        this.ShowElementPackDetails(elementPack);
                    }
                }
            }
        }

        /// <summary>
        /// Re-lays out a diagram only when its layout hash differs from the stored one. Roots,
        /// meaning nodes with no inbound connection ordered by Y, are stacked at the first root's
        /// position with 20 between each root's bounding rectangle and the next root. Visible
        /// descendants are indented through ArrangeDiagramChild.
        /// </summary>
        protected void ArrangeDiagram(ViewDiagramModel modelToArrange, bool affectsPreview = true)
        {
            if (!this.DiagramLayoutHashLookup.TryGetValue(
                    modelToArrange,
                    out string hash) ||
                hash != modelToArrange.CalculateLayoutHash())
            {
                IOrderedEnumerable<ViewDiagramNode> rootLevelNodes =
                    modelToArrange.ViewDiagramNodes
                        .Where(node => node.InboundConnectedNodes.Any() == false)
                        .OrderBy(node => node.Bounds.Y);

                if (rootLevelNodes.Any())
                {
                    var rootNodeX = rootLevelNodes.First().Bounds.X;
                    var rootNodeY = rootLevelNodes.First().Bounds.Y;

                    foreach (ViewDiagramNode rootNode in rootLevelNodes)
                    {
                        rootNode.Bounds = new Rect(
                            new Point(
                                rootNodeX,
                                rootNodeY),
                            rootNode.Bounds.Size);

                        // Announces HasChildren again so the root's visuals reflect its current
                        // connections.
                        rootNode.RaisePropertyChanged(nameof(rootNode.HasChildren));

                        var childNodes = rootNode.OutboundConnectedNodes.Where(n => n.IsVisible).ToList();
                        for (var idx = 0; idx < childNodes.Count; idx++)
                        {
                            ViewDiagramNode previousNode = rootNode;
                            if (idx > 0)
                            {
                                previousNode = childNodes[idx - 1];
                            }

                            this.ArrangeDiagramChild(childNodes[idx], rootNode, previousNode);
                        }

                        // Uses the bounding rectangle after the children are placed, so a root at
                        // Y 50 whose subtree ends at 300 puts the next root at 320.
                        rootNodeY = rootNode.BoundingRectangle.Bottom + 20;
                    }

                    // The hash is stored only when the diagram has roots. A layout change still
                    // requests a preview refresh when affectsPreview is true, even with no roots.
                    this.DiagramLayoutHashLookup[modelToArrange] = modelToArrange.CalculateLayoutHash();
                }

                if (affectsPreview)
                {
                    this.AutoRefreshPreview();
                }
            }
        }

        /// <summary>
        /// Replaces the properties panel with the editor for one element. List nodes get the list
        /// editor, titled "One or more" followed by the owner property's inner type name when that
        /// is known. Every other provider gets the general editor, which also tracks the owning
        /// diagram.
        /// </summary>
        protected void ShowViewElementEditor(IViewElementFieldValueProvider valueProvider)
        {
            this.ClearPropertiesPanel();
            if (valueProvider != null && valueProvider.ViewElement != null)
            {
                this.PropertiesPanelTitle = valueProvider.ViewElement.Name;
                var node = valueProvider as ViewDiagramNode;
                if (node != null)
                {
                    // The node's diagram becomes the target of later cut and paste.
                    this.CurrentDiagramModel = node.DiagramModel;
                }

                if (node != null && node.IsList)
                {
                    var viewElement = (ListViewElementDiagramNode)valueProvider;
                    if (viewElement.OwnerProperty != null && viewElement.OwnerProperty.DataType != null)
                    {
                        this.PropertiesPanelTitle = $"One or more {viewElement.OwnerProperty.DataType.InnerTypeDefinition.Name}";
                    }

                    NavigationService.Current.NavigateTo<IListViewElementPropertiesEditorViewModel>(
                        this.RegionManager,
                        RegionNames.ViewEditorPropertiesRegion,
                        viewModel =>
                            {
                                viewModel.ViewEditorViewModel = this;
                                viewModel.ViewElementDiagramNode = viewElement;
                                viewModel.ChangeMonitor = this.ChangeMonitor;
                            });
                }
                else
                {
                    NavigationService.Current.NavigateTo<IViewElementPropertiesEditorViewModel>(
                        this.RegionManager,
                        RegionNames.ViewEditorPropertiesRegion,
                        viewModel =>
                            {
                                viewModel.ViewEditorViewModel = this;
                                viewModel.ViewDefinition = this.ViewElementContainerDefinition;
                                viewModel.ViewElementFieldValueProvider = valueProvider;
                                viewModel.ChangeMonitor = this.ChangeMonitor;
                                viewModel.LibraryDefinition = this.LibraryDefinition;
                                // Render-affecting field edits schedule a preview refresh. The
                                // handler is removed in the property editor's own cleanup, so a
                                // closed editor no longer refers to this one.
                                viewModel.FieldChanged += this.FieldChangedHandler;
                                viewModel.CleanupActions.Add(() =>
                                    viewModel.FieldChanged -= this.FieldChangedHandler);
                            });
                }
            }
        }

        /// <summary>
        /// Closes the first active view in the properties region, if any, before another editor is
        /// opened there.
        /// </summary>
        protected void ClearPropertiesPanel()
        {
            object currentView = this.RegionManager.Regions[RegionNames.ViewEditorPropertiesRegion].ActiveViews
                .FirstOrDefault();
            if (currentView != null)
            {
                NavigationService.Current.Close((IViewModel)currentView);
            }
        }

        /// <summary>
        /// Deletes a behavior through the refactoring dialog, using a process removal task.
        /// Afterwards the version control status is refreshed. A null property does nothing.
        /// </summary>
        protected void PerformDeleteBehavior(ProcessEntityDefinitionProperty property)
        {
            if (property != null)
            {
                IProcessDefinition processDefinition = property.ProcessDefinition;
                NavigationService.Current.NavigateTo<IApplyRefactoringViewModel>(
                    RegionNames.ViewBoundModalWindow,
                    viewModel =>
                        {
                            var refactoringTask = new RemoveProcessRefactoringTask(processDefinition);
                            viewModel.RefreshTargetsAction = () => new ObservableCollection<IRefactoringRequest>
                                {
                                    new RefactoringRequest(refactoringTask, this.OperatingContext)
                                };
                            viewModel.PostRefactoringAction = identifier => this.HandlePostRefactoring();
                            viewModel.RefactoringSource = processDefinition;
                        });
            }
        }

        /// <summary>
        /// Opens a new process-owner change batch only for a container that has never been saved;
        /// returns false otherwise.
        /// </summary>
        protected override bool TryOpenBatch()
        {
            if (this.HasNeverBeenSaved)
            {
                BatchChangeManagementService.Current.OpenNewProcessOwnerBatch(this.ViewElementContainerDefinition, this.ProjectDefinition.Id);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Shows element pack details in the properties panel. The title falls back to
        /// "ElementPack" when the node has no pack definition.
        /// </summary>
        private void ShowElementPackDetails(ViewElementPackDiagramNode selectedNode)
        {
            this.ClearPropertiesPanel();
            if (selectedNode != null)
            {
                this.CurrentDiagramModel = selectedNode.DiagramModel;
                this.PropertiesPanelTitle = selectedNode.ElementPackDefinition != null
                                                ? selectedNode.ElementPackDefinition.Name
                                                : "ElementPack";
                NavigationService.Current.NavigateTo<IElementPackPropertiesEditorViewModel>(
                    this.RegionManager,
                    RegionNames.ViewEditorPropertiesRegion,
                    viewModel =>
                        {
                            viewModel.ViewElementPackDiagramNode = selectedNode;
                            viewModel.ChangeMonitor = this.ChangeMonitor;
                            viewModel.ViewElementContainerViewModel = this;
                        });
            }
        }

        /// <summary>
        /// Only field changes marked as affecting rendering lead to a debounced preview refresh.
        /// </summary>
        private void FieldChangedHandler(object sender, FieldChangedEventArgs args)
        {
            if (args.ChangedField.AffectsRender)
            {
                this.ScheduleRefreshPreview();
            }
        }

        /// <summary>
        /// Added, deleted and updated events all take the same path, since each only needs the
        /// Behaviors list re-read.
        /// </summary>
        private void HandleBehaviorAdded(BehaviorAddedEventData behaviorAddedEventData)
        {
            this.HandleBehaviorAddedOrUpdated(behaviorAddedEventData.Behavior);
        }

        private void HandleBehaviorDeleted(BehaviorDeletedEventData behaviorDeletedEventData)
        {
            this.HandleBehaviorAddedOrUpdated(behaviorDeletedEventData.Behavior);
        }

        private void HandleBehaviorUpdated(BehaviorUpdatedEventData behaviorUpdatedEventData)
        {
            this.HandleBehaviorAddedOrUpdated(behaviorUpdatedEventData.Behavior);
        }

        /// <summary>
        /// Re-announces Behaviors only when the behavior belongs to this editor's definition: same
        /// model type, then equal by Equals.
        /// </summary>
        private void HandleBehaviorAddedOrUpdated(IProcessDefinition behavior)
        {
            IPropertiesProviderModelDefinition owner = behavior.Owner;
            if (owner.ModelType == this.ViewElementContainerDefinition.ModelType &&
                Equals(owner, this.ViewElementContainerDefinition))
            {
                this.OnPropertyChanged(nameof(this.Behaviors));
            }
        }

        /// <summary>
        /// After a refactoring the version control status is refreshed, passing false.
        /// </summary>
        private void HandlePostRefactoring()
        {
            this.UpdateVersionControlStatus(false);
        }

        /// <summary>
        /// Places one child and then, recursively, its visible descendants. Each level is indented
        /// 40 from its parent. The first child sits 20 below the parent's own bounds, and each
        /// later child sits 20 below the previous sibling's bounding rectangle, which includes that
        /// sibling's placed subtree.
        /// </summary>
        private void ArrangeDiagramChild(ViewDiagramNode childNode, ViewDiagramNode parentNode, ViewDiagramNode previousNode)
        {
            childNode.RaisePropertyChanged(nameof(childNode.HasChildren));
            // Fixes the parent's bottom connector at X offset 20 so it lines up with the indented
            // children.
            parentNode.BottomConnectionXPosition = 20;

            // For the first child only the parent node's own bounds count. For example, a parent
            // at (50, 50) sized 290 by 35 puts the first child at (90, 105).
            Rect referenceBoundingRectangle = previousNode.Bounds;
            if (previousNode != parentNode)
            {
                referenceBoundingRectangle = previousNode.BoundingRectangle;
            }

            // If the first child's subtree ends at 200, the next sibling goes to (90, 220).
            childNode.Bounds = new Rect(new Point(parentNode.Bounds.X + 40, referenceBoundingRectangle.Bottom + 20), childNode.Bounds.Size);

            var childNodes = childNode.OutboundConnectedNodes.Where(n => n.IsVisible).ToList();
            for (var idx = 0; idx < childNodes.Count; idx++)
            {
                ViewDiagramNode outboundConnectedNode = childNodes[idx];
                ViewDiagramNode referenceNode = childNode;
                if (idx > 0)
                {
                    referenceNode = childNodes[idx - 1];
                }
                this.ArrangeDiagramChild(outboundConnectedNode, childNode, referenceNode);
            }
        }

        private void SetupChangeMonitor()
        {
            this.ChangeMonitor = new ChangeMonitor(this);
        }

        private void TeardownChangeMonitor()
        {
            this.ChangeMonitor.StopMonitoring();
        }

        private void SetupEvents()
        {
            this.ChangeMonitor.ChangeDetected += this.HandleChangeDetectedEvent;
        }

        private void TeardownEvents()
        {
            this.ChangeMonitor.ChangeDetected -= this.HandleChangeDetectedEvent;
        }

        /// <summary>
        /// Runs on the background task from RefreshPreview. The flag starts as failed, the
        /// definition is cloned, and a preview project build is run with this editor's token. The
        /// build result becomes the success flag, and a failure is logged and ends loading.
        /// </summary>
        private void BuildPreview(List<RenravelErrorDetail> errorList)
        {
            this.IsPreviewBuildSuccessful = false;
            var project = new Renravel.Build.RenravelProject(this.ProjectDefinition.GetLocalPath(), this.ProjectDefinition);
            project.RenravelBuildEvent += (sender, args) =>
                {
                };
            // Build errors are collected into the caller's list and immediately mark the preview
            // as failed and no longer loading.
            project.RenravelErrorEvent += (sender, args) =>
                {
                    errorList.Add(args.ErrorDetail);
                    this.IsPreviewBuildSuccessful = false;
                    this.PreviewLoading = false;
                };

            // The clone isolates the preview from edits made while the build runs;
            // SetDisplayResolution later writes its files from this same object.
            this.previewViewElementContainerDefinition = this.ViewElementContainerDefinition.Clone() as IViewElementContainerDefinition;
            this.IsPreviewBuildSuccessful = project.BuildPreview(
                this.previewViewElementContainerDefinition,
                this.PreviewIdentityToken);

            if (this.IsPreviewBuildSuccessful == false)
            {
                var stringBuilder = new System.Text.StringBuilder();
                foreach (var renravelErrorDetail in errorList)
                {
                    stringBuilder.AppendLine(Convert.ToString(renravelErrorDetail));
                    ExceptionLogger.LogException(new ApplicationException(Convert.ToString(stringBuilder)), "building preview");
                }

                this.PreviewLoading = false;
            }
        }

        /// <summary>
        /// Adds a new node as an unconnected root sized 290 by 35 at X 50, 50 below the last root
        /// node's Y. For example, a last root at Y 130 gives Y 180, and an empty diagram gives Y
        /// 50. The new node is then selected.
        /// </summary>
        private void AddDisconnectedNodeToDiagram(ViewDiagramModel sourceDiagramModel, ViewDiagramNode viewDiagramNode)
        {
            sourceDiagramModel.Nodes.Add(viewDiagramNode);

            var rootLevelNode = sourceDiagramModel.RootLevelNodes.LastOrDefault();
            double verticalOffset = rootLevelNode?.Bounds.Y ?? 0;

            viewDiagramNode.Bounds = new Rect(new Point(50, verticalOffset + 50), new Size(290, 35));

            this.ViewManager.SelectNode(node => node.Id == viewDiagramNode.Id);
        }

        /// <summary>
        /// Background work for RefreshPreview: a fresh error list is created for every build.
        /// </summary>
        private void LoadPreviewContent()
        {
            var errorList = new List<RenravelErrorDetail>();
            this.BuildPreview(errorList);
        }

        /// <summary>
        /// Runs when the background build completes. If the editor was disposed meanwhile, it only
        /// removes the preview content. After a successful build it displays the preview at the
        /// selected resolution and marks the first load as done.
        /// </summary>
        private void RequestPreviewLoad()
        {
            if (this.IsDisposed)
            {
                this.CleanupPreviewContent();
                return;
            }

            if (this.IsPreviewBuildSuccessful)
            {
                try
                {
                    this.SetDisplayResolution();
                    this.HasInitialPreviewLoaded = true;
                }
                catch (Exception exception)
                {
                    ExceptionLogger.LogException(exception, "error displaying preview content");
                    this.IsPreviewBuildSuccessful = false;
                    this.PreviewLoading = false;
                    throw;
                }
            }
        }

        /// <summary>
        /// Applies the selected resolution and generates the preview for the cloned definition. It
        /// fetches the loader's content for this token and writes the HTML file to the content URL,
        /// the locale file and the view JSON file. Only then does it raise the navigation event
        /// with the project's theme and locale and the selected width and height.
        /// </summary>
        private void SetDisplayResolution()
        {
            this.DisplayResolution = this.SelectedResolution;
            PreviewContent previewContent = PreviewContentLoaderService.Current.RetrievePreviewContent(
                this.previewViewElementContainerDefinition,
                this.ProjectDefinition,
                this.PreviewIdentityToken);

            var viewStructureHtmlWriter = new ViewEditorHtmlWriter();
            viewStructureHtmlWriter.GeneratePreviewHtmlFile(
                this.previewViewElementContainerDefinition,
                previewContent.ContentUrl);
            var viewFrameworkTranslationWriter = new ViewEditorTranslationWriter();
            viewFrameworkTranslationWriter.GeneratePreviewLocaleFile(
                this.previewViewElementContainerDefinition,
                this.ProjectDefinition,
                this.PreviewIdentityToken);
            var viewJsonWriter = new ViewEditorViewJsonWriter();
            viewJsonWriter.GenerateViewJsonFile(
                this.previewViewElementContainerDefinition,
                this.ProjectDefinition,
                this.PreviewIdentityToken,
                true);

            this.OnNavigationRequested(
                new WebViewNavigationRequestEventArgs(previewContent)
                    {
                        ContentTheme = this.ProjectDefinition.DisplaySettings.DefaultTheme,
                        ContentLocale = this.ProjectDefinition.DisplaySettings.DefaultLocale,
                        DesiredWidth = this.SelectedResolution.Width,
                        DesiredHeight = this.SelectedResolution.Height
                    });
        }

        /// <summary>
        /// Creates the node for an add request. The element pack definition is wrapped with the
        /// project's core library, and any other element is wrapped as is. Child nodes for its
        /// properties are added through the node builder from the service factory.
        /// </summary>
        private ViewDiagramNode CreateNewViewDiagramNode(AddViewNodeRequest addViewNodeRequest)
        {
            ViewElementItemContainer viewElementItemContainer = Equals(
                    addViewNodeRequest.ChildViewElement,
                    ViewElementDefinitionService.Current.ElementPackViewElementDefinition)
                ? new ViewElementItemContainer("Element Pack", this.ProjectDefinition.CoreLibrary)
                : new ViewElementItemContainer(addViewNodeRequest.ChildViewElement);

            ViewDiagramNode newNode = ViewDiagramNodeBuilder.CreateNodeInstance(
                this.CurrentDiagramModel,
                null,
                viewElementItemContainer,
                null);

            ServiceFactory.Current.Create<IViewElementNodeBuilder>().AddNodesForProperties(
                this.CurrentDiagramModel,
                newNode);
            return newNode;
        }
    }
}
