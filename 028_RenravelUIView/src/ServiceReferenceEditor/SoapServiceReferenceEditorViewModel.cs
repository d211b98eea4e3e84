/*
 * Edits a SOAP service reference definition. The definition is fetched from
 * SoapServiceReferenceDefinitionService, cloned into ModelDefinition and edited there. Selecting a
 * tab navigates a Prism region to a child editor, which is then given this editor and the current
 * model. Saving runs through RefactorableModelSaveHelper, then reloads the saved version and
 * records the service timestamp. TryRefreshView compares against that timestamp to decide when to
 * reload.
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
    public class SoapServiceReferenceEditorViewModel : ServiceReferenceEditorViewModel<ISoapServiceReferenceDefinition>, ISoapServiceReferenceEditorViewModel
    {
        /// <summary>
        /// Last definition returned by the service. Every refresh hands ModelDefinition a Clone of
        /// it rather than this instance.
        /// </summary>
        private ISoapServiceReferenceDefinition _latestServiceReferenceVersion;

        #region Constructor ------------------------------------------------
        public SoapServiceReferenceEditorViewModel( IServiceReferenceEditorView view ) : base( view )
        {
        }
        #endregion

        #region Public -----------------------------------------------------
        /// <summary>
        /// Retrieves the latest Service Reference Definition version and resets the IsDirty flag.
        /// </summary>
        public override void RefreshModel()
        {
            // Order matters here. RefreshServiceReferenceDefinition reads the field set on this
            // line, and UpdateTimestamp sets the baseline used by TryRefreshView.
            _latestServiceReferenceVersion = SoapServiceReferenceDefinitionService.Current.FindById( ModelDefinition.Id );
            RefreshServiceReferenceDefinition();
            UpdateTimestamp();
        }

        public override void HandleTabControlOnSelectionChanged(ModelEditorTabItem selectedTabItem)
        {
            // Set before navigating, so GetSelectedComponentRegionName reports the region of the
            // new tab.
            SelectedEditorTabItem = selectedTabItem;
            using (WaitCursor.StartWait())
            {
                // Each case names its Update*Tab method as the callback for the resolved view
                // model. Other tab types only record the selection.
                switch (selectedTabItem.TabItemType)
                {
                    case ModelEditorTabItemType.BehaviorList:
                        NavigationService.Current.NavigateTo<ISoapServiceProcessListEditorViewModel>(RegionManager, RegionNames.ModelEditorBehaviorListTabRegion, UpdateBehaviorListTab);
                        break;
                    case ModelEditorTabItemType.TagList:
                        NavigationService.Current.NavigateTo<ISoapServiceReferenceTagListEditorViewModel>(RegionManager, RegionNames.ModelEditorTagListTabRegion, UpdateTagListTab);
                        break;
                    case ModelEditorTabItemType.Reference:
                        NavigationService.Current.NavigateTo<ISoapReferenceDetailListEditorViewModel>(RegionManager, RegionNames.ServiceReferenceEditorReferenceTabRegion, UpdateReferenceDetailsTab);
                        break;
                    case ModelEditorTabItemType.DataTransfer:
                        NavigationService.Current.NavigateTo<ISoapServiceReferenceDataTransferListEditorViewModel>(RegionManager, RegionNames.ServiceReferenceEditorDataTransferTabRegion, UpdateDataTransferTab);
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
            // The helper receives the operating context and calls back into
            // SaveSoapServiceReference to do the component save.
            var saveHelper = new RefactorableModelSaveHelper( OperatingContext );
            saveHelper.Save( ModelDefinition, SaveSoapServiceReference );
        }

        protected void SaveSoapServiceReference( Identifier batchChangeId )
        {
            SaveComponent();
            // ChangeMonitor is paused while RefreshModel replaces ModelDefinition, so the reload
            // runs outside its monitoring, and is resumed afterwards.
            ChangeMonitor.Pause();

            RefreshModel();

            ChangeMonitor.Resume();
        }

        protected override void TryRefreshView()
        {
            // Reloads only when the service has newer data and the editor has neither unsaved
            // edits nor a never-saved model. For example, with a stored timestamp T1, a service
            // timestamp T2 later than T1 and IsDirty false, it reloads; with IsDirty true, the
            // user's edits are kept.
            if (LastUpdateTimestamp < SoapServiceReferenceDefinitionService.Current.LastUpdateTimestamp && !IsDirty && !HasNeverBeenSaved)
            {
                ChangeMonitor.Pause();
                TryRefresh();
                ChangeMonitor.Resume();
            }
        }

        protected override bool TryRefresh()
        {
            _latestServiceReferenceVersion = SoapServiceReferenceDefinitionService.Current.FindById( ModelDefinition.Id );
            // Returns false when the Id is no longer found, leaving ModelDefinition as it was.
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

            // An existing definition is opened as a clone with its namespace split, and the return
            // skips building a new one.
            _latestServiceReferenceVersion = SoapServiceReferenceDefinitionService.Current.FindById(serviceReferenceId);
            if (_latestServiceReferenceVersion != null)
            {
                ModelDefinition = (ISoapServiceReferenceDefinition)_latestServiceReferenceVersion.Clone();
                SplitNamespace();
                return;
            }

            // When no definition exists, a new one is built from the navigation parameters: the
            // library's LibraryDco, a NamespaceInfo from the namespace extension, the given name
            // and Id, and a Category tag named by CategoryName.
            var libraryDefinition = LibraryDefinitionService.Current.FindById(renravelNavigationParameters.LibraryId);
            var namespaceInfo = new NamespaceInfo(renravelNavigationParameters.NamespaceExtension, libraryDefinition, ModelType.SoapServiceReference);

            var modelDefinition = new SoapServiceReferenceDefinition(serviceReferenceName, serviceReferenceId, libraryDefinition.LibraryDco, namespaceInfo);
            modelDefinition.Tags.Add(new MiriRa.Taxonomy.Tag(renravelNavigationParameters.CategoryName, MiriRa.Taxonomy.TagType.Category));

            ModelDefinition = modelDefinition;
            // These flags make the guard in TryRefreshView skip reloading, so the unsaved new
            // model is not replaced.
            IsDirty = true;
            HasNeverBeenSaved = true;
        }

        protected override void RefreshServiceReferenceDefinition()
        {
            // Same clone-then-SplitNamespace steps as opening an existing definition, but through
            // SetModelDefinition.
            SetModelDefinition((ISoapServiceReferenceDefinition)_latestServiceReferenceVersion.Clone());
            SplitNamespace();
        }

        protected override string GetSelectedComponentRegionName()
        {
            // These mappings must match the regions used in HandleTabControlOnSelectionChanged.
            // Any other tab type yields null.
            switch (SelectedEditorTabItem.TabItemType)
            {
                case ModelEditorTabItemType.TagList:
                    return RegionNames.ModelEditorTagListTabRegion;
                case ModelEditorTabItemType.Reference:
                    return RegionNames.ServiceReferenceEditorReferenceTabRegion;
                case ModelEditorTabItemType.BehaviorList:
                    return RegionNames.ModelEditorBehaviorListTabRegion;
                case ModelEditorTabItemType.DataTransfer:
                    return RegionNames.ServiceReferenceEditorDataTransferTabRegion;
                default:
                    break;
            }

            return null;
        }

        protected override bool IsDuplicateNameDetected()
        {
            // Duplicate detection is delegated to the service, scoped by OperatingContext.
            return SoapServiceReferenceDefinitionService.Current.IsDuplicateName(ModelDefinition, OperatingContext);
        }

        protected override void UpdateTimestamp()
        {
            // Records the baseline that TryRefreshView compares with the service's
            // LastUpdateTimestamp.
            LastUpdateTimestamp = SoapServiceReferenceDefinitionService.Current.LastUpdateTimestamp;
        }

        protected override void ConfigureEvents()
        {
            base.ConfigureEvents();

            // Each subscription is paired with its unsubscribe through AutoCleanupAction. Added,
            // updated and deleted process events each pass the event's ServiceProcess to
            // UpdateBehaviorListTab.
            AutoCleanupAction(() => SoapServiceProcessUpdatedEvent.SubscribeUsing(o => UpdateBehaviorListTab(o.ServiceProcess)),
                SoapServiceProcessUpdatedEvent.UnsubscribeFrom);
            AutoCleanupAction(() => SoapServiceProcessAddedEvent.SubscribeUsing(o => UpdateBehaviorListTab(o.ServiceProcess)),
                SoapServiceProcessAddedEvent.UnsubscribeFrom);
            AutoCleanupAction(() => SoapServiceProcessDeletedEvent.SubscribeUsing(o => UpdateBehaviorListTab(o.ServiceProcess)),
                SoapServiceProcessDeletedEvent.UnsubscribeFrom);
        }
        #endregion

        #region Private ----------------------------------------------------
        /// <summary>
        /// Like the three tab methods below, this sets SourceEditor before Refresh, so the child
        /// view model is tied to this editor and loads the current ModelDefinition.
        /// </summary>
        private void UpdateReferenceDetailsTab(ISoapReferenceDetailListEditorViewModel view)
        {
            view.SourceEditor = this;
            view.Refresh( ModelDefinition );
        }

        private void UpdateDataTransferTab(ISoapServiceReferenceDataTransferListEditorViewModel view)
        {
            view.SourceEditor = this;
            view.Refresh( ModelDefinition );
        }

        private void UpdateBehaviorListTab(ISoapServiceProcessListEditorViewModel view)
        {
            view.SourceEditor = this;
            view.Refresh( ModelDefinition );
        }

        private void UpdateTagListTab(ISoapServiceReferenceTagListEditorViewModel view)
        {
            view.SourceEditor = this;
            view.Refresh( ModelDefinition );
        }
        #endregion
    }
}
