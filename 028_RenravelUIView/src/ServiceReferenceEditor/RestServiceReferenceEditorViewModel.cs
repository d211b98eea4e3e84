/*
 * _latestServiceReferenceVersion holds the version last read from
 * RestServiceReferenceDefinitionService, and ModelDefinition is always set to a clone of it, or to
 * a fresh definition for a new reference. Selecting a tab navigates its component view model into
 * a region and hands it this editor and the current ModelDefinition. A save goes through
 * RefactorableModelSaveHelper, which calls back into SaveRestServiceReference to save the
 * components and reload. TryRefreshView compares timestamps to decide whether to reload when the
 * service has changed.
 */
using System.Diagnostics;
using Renravel.UI.View.EntityEditor;
using MiriRa.WebService;
using Renravel.Common.Events;
using MiriRa.Events;
using Renravel.UI.Common;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using Renravel.UI.Common.UserControls;
using Renravel.Infrastructure;
using Renravel.Common;
using Renravel.Common.Identifiers;
using MiriRa.Common;
using MiriRa.Project;
using MiriRa.TypeDefinition;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    /// <summary>
    /// Editor for REST service references: it keeps a stored copy of the definition and edits a
    /// clone of it, so the stored copy is only replaced through a save.
    /// </summary>
    public class RestServiceReferenceEditorViewModel : ServiceReferenceEditorViewModel<IRestServiceReferenceDefinition>, IRestServiceReferenceEditorViewModel
    {
        /// <summary>
        /// Null for a reference that has never been saved. Otherwise it is only ever cloned, never
        /// edited.
        /// </summary>
        private IRestServiceReferenceDefinition _latestServiceReferenceVersion;

        #region Constructor ------------------------------------------------
        public RestServiceReferenceEditorViewModel( IServiceReferenceEditorView view ) : base( view )
        {
        }
        #endregion

        #region Public -----------------------------------------------------
        /// <summary>
        /// Retrieves the latest Service Reference Definition version and resets the IsDirty flag.
        /// </summary>
        public override void RefreshModel()
        {
            // Unlike TryRefresh, this does not check for a null result, so it expects the id to
            // exist in the service, as it does right after a save.
            _latestServiceReferenceVersion = RestServiceReferenceDefinitionService.Current.FindById( ModelDefinition.Id );
            RefreshServiceReferenceDefinition();
            // Recording the service's timestamp stops TryRefreshView from reloading the same data
            // again.
            UpdateTimestamp();
        }

        public override void HandleTabControlOnSelectionChanged(ModelEditorTabItem selectedTabItem)
        {
            // This is stored before navigating so that GetSelectedComponentRegionName can map the
            // current tab to its region.
            SelectedEditorTabItem = selectedTabItem;
            using (WaitCursor.StartWait())
            {
                // Each tab type opens its own view model in its own region; other tab types do
                // nothing here. Keep these cases matched with GetSelectedComponentRegionName.
                switch (selectedTabItem.TabItemType)
                {
                    case ModelEditorTabItemType.BehaviorList:
                        NavigationService.Current.NavigateTo<IRestServiceProcessListEditorViewModel>(RegionManager, RegionNames.ModelEditorBehaviorListTabRegion, UpdateBehaviorListTab);
                        break;
                    case ModelEditorTabItemType.Security:
                        NavigationService.Current.NavigateTo<ISecurityListEditorViewModel>(RegionManager, RegionNames.SecurityListEditorTabRegion, UpdateSecurityTab);
                        break;
                    case ModelEditorTabItemType.Reference:
                        NavigationService.Current.NavigateTo<IRestReferenceDetailListEditorViewModel>(RegionManager, RegionNames.ServiceReferenceEditorReferenceTabRegion, UpdateReferenceDetailsTab);
                        break;
                    case ModelEditorTabItemType.DataTransfer:
                        NavigationService.Current.NavigateTo<IRestServiceReferenceDataTransferListEditorViewModel>(RegionManager, RegionNames.ServiceReferenceEditorDataTransferTabRegion, UpdateDataTransferTab);
                        break;
                }
            }
        }
        #endregion

        #region Protected --------------------------------------------------
        /// <summary>
        /// Call to save the current Service Reference Definition.
        /// </summary>
        /// <remarks>
        /// This will allow for the target ViewModel to specific how it will
        /// save model definition based on its own requirements while still
        /// allowing the use of CommonSaveCommand for all ViewModels.
        /// One such difference would be the ModelDefinition's type;
        /// Some implementations could use an abstract model definition to
        /// communicate with the export The TypeDefinitionEditorViewModel.
        /// </remarks>
        protected override void SaveServiceReference()
        {
            // The helper receives SaveRestServiceReference as the callback that does the actual
            // saving.
            var saveHelper = new RefactorableModelSaveHelper( OperatingContext );
            saveHelper.Save( ModelDefinition, SaveRestServiceReference );
        }

        protected void SaveRestServiceReference( Identifier batchChangeId )
        {
            // Components are saved first. The reload then swaps in a clone of the saved version
            // while the change monitor is paused, and it is resumed afterwards.
            SaveComponent();
            ChangeMonitor.Pause();

            RefreshModel();

            ChangeMonitor.Resume();
        }

        protected override void TryRefreshView()
        {
            // This reloads only when the service holds newer data, there are no unsaved edits and
            // the reference exists in the store. For example, with a stored T1, a service T2 and
            // T2 > T1, a clean editor reloads, but a dirty one keeps its edits.
            if (LastUpdateTimestamp < RestServiceReferenceDefinitionService.Current.LastUpdateTimestamp && !IsDirty && !HasNeverBeenSaved)
            {
                ChangeMonitor.Pause();
                TryRefresh();
                ChangeMonitor.Resume();
            }
        }

        protected override bool TryRefresh()
        {
            _latestServiceReferenceVersion = RestServiceReferenceDefinitionService.Current.FindById( ModelDefinition.Id );
            // If the reference is gone from the service, this returns false and leaves
            // ModelDefinition unchanged.
            if ( _latestServiceReferenceVersion == null )
            {
                return false;
            }

            RefreshServiceReferenceDefinition();
            return true;
        }

        protected override void InitializeServiceReferenceDefinition(ServiceReferenceEditorNavigationParameters renravelNavigationParameters)
        {

            var serviceReferenceId = renravelNavigationParameters.ServiceReferenceId;
            var serviceReferenceName = renravelNavigationParameters.ServiceReferenceName;

            _latestServiceReferenceVersion = RestServiceReferenceDefinitionService.Current.FindById(serviceReferenceId);
            if (_latestServiceReferenceVersion != null)
            {
                // The copy is edited so that the stored object only changes through a save.
                ModelDefinition = (IRestServiceReferenceDefinition)_latestServiceReferenceVersion.Clone();
                SplitNamespace();
                return;
            }

            // New reference: the library is looked up by id, the namespace is built from the
            // navigation extension, and the category name becomes a Category tag.
            var libraryDefinition = LibraryDefinitionService.Current.FindById(renravelNavigationParameters.LibraryId);
            var namespaceInfo = new NamespaceInfo(renravelNavigationParameters.NamespaceExtension, libraryDefinition, ModelType.RestServiceReference);

            var modelDefinition = new RestServiceReferenceDefinition(serviceReferenceName, serviceReferenceId, libraryDefinition.LibraryDco, namespaceInfo);
            modelDefinition.Tags.Add(new MiriRa.Taxonomy.Tag(renravelNavigationParameters.CategoryName, MiriRa.Taxonomy.TagType.Category));

            ModelDefinition = modelDefinition;
            // Setting HasNeverBeenSaved keeps TryRefreshView from trying to reload an id the
            // service does not yet know.
            IsDirty = true;
            HasNeverBeenSaved = true;
        }

        protected override void RefreshServiceReferenceDefinition()
        {
            // This clones again on every refresh, so each refresh starts from the stored version.
            SetModelDefinition((IRestServiceReferenceDefinition)_latestServiceReferenceVersion.Clone());
            SplitNamespace();
        }

        protected override string GetSelectedComponentRegionName()
        {
            switch (SelectedEditorTabItem.TabItemType)
            {
                case ModelEditorTabItemType.Security:
                    return RegionNames.SecurityListEditorTabRegion;
                case ModelEditorTabItemType.Reference:
                    return RegionNames.ServiceReferenceEditorReferenceTabRegion;
                case ModelEditorTabItemType.BehaviorList:
                    return RegionNames.ModelEditorBehaviorListTabRegion;
                case ModelEditorTabItemType.DataTransfer:
                    return RegionNames.ServiceReferenceEditorDataTransferTabRegion;
                default:
                    break;
            }

            // Null is returned for any tab type not listed above.
            return null;
        }

        protected override bool IsDuplicateNameDetected()
        {
            // The name check is made against the service using OperatingContext.
            return RestServiceReferenceDefinitionService.Current.IsDuplicateName(ModelDefinition, OperatingContext);
        }

        protected override void UpdateTimestamp()
        {
            LastUpdateTimestamp = RestServiceReferenceDefinitionService.Current.LastUpdateTimestamp;
        }

        protected override void ConfigureEvents()
        {
            // The base subscriptions come first. Each AutoCleanupAction pairs a subscription with
            // its unsubscribe, and the added, updated and deleted process events all route to
            // UpdateBehaviorListTab.
            base.ConfigureEvents();

            AutoCleanupAction(() => RestServiceProcessUpdatedEvent.SubscribeUsing(o => UpdateBehaviorListTab(o.ServiceProcess)),
                RestServiceProcessUpdatedEvent.UnsubscribeFrom);
            AutoCleanupAction(() => RestServiceProcessAddedEvent.SubscribeUsing(o => UpdateBehaviorListTab(o.ServiceProcess)),
                RestServiceProcessAddedEvent.UnsubscribeFrom);
            AutoCleanupAction(() => RestServiceProcessDeletedEvent.SubscribeUsing(o => UpdateBehaviorListTab(o.ServiceProcess)),
                RestServiceProcessDeletedEvent.UnsubscribeFrom);
        }
        #endregion

        #region Private ----------------------------------------------------
        private void UpdateReferenceDetailsTab(IRestReferenceDetailListEditorViewModel view)
        {
            // Each tab callback makes this editor the component's SourceEditor, then refreshes the
            // component with the current clone, so its edits apply to the unsaved copy.
            view.SourceEditor = this;
            view.Refresh( ModelDefinition );
        }

        private void UpdateDataTransferTab(IRestServiceReferenceDataTransferListEditorViewModel view)
        {
            view.SourceEditor = this;
            view.Refresh( ModelDefinition );
        }

        private void UpdateBehaviorListTab(IRestServiceProcessListEditorViewModel view)
        {
            view.SourceEditor = this;
            view.Refresh( ModelDefinition );
        }

        private void UpdateSecurityTab(ISecurityListEditorViewModel view)
        {
            view.SourceEditor = this;
            view.Refresh( ModelDefinition );
        }
        #endregion
    }
}
