/*
 * Edits one gRPC service reference definition by working on a clone of the stored definition,
 * which is looked up by id through GrpcServiceReferenceDefinitionService. When a tab is selected,
 * the matching child editor is navigated into its region and handed this editor and the current
 * model. Saving goes through RefactorableModelSaveHelper, then reloads the model with the change
 * monitor paused. TryRefreshView reloads from the service only when the service reports a newer
 * timestamp and there are no unsaved or first-time edits, and process add, delete and update
 * events refresh the behavior list tab.
 */
using Renravel.Common;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa;
using MiriRa.Events;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using MiriRa.WebService;
using Renravel.UI.Common.UserControls;
using System.ComponentModel;
using Renravel.Common.Identifiers;
using Renravel.UI.View.EntityEditor;
using MiriRa.Taxonomy;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    public class GrpcServiceReferenceEditorViewModel
        :
            ServiceReferenceEditorViewModel<MiriRa.WebService.IGrpcServiceReferenceDefinition>,
            IGrpcServiceReferenceEditorViewModel
    {
        #region constructor(s)/destructor

        public GrpcServiceReferenceEditorViewModel(IServiceReferenceEditorView view)
            : base(view)
        {

        }

        #endregion constructor(s)/destructor

        #region method(s)

        #region public method(s)

        public override void RefreshModel()
        {
            // Reloads the stored definition by the current model's id;
            // RefreshServiceReferenceDefinition clones from this field, so it has to be set first.
            _existingServiceReferenceDefinition = GrpcServiceReferenceDefinitionService.Current.FindById(ModelDefinition.Id);

            RefreshServiceReferenceDefinition();
            // Records the service timestamp so TryRefreshView treats this state as current until
            // the service reports a later one.
            UpdateTimestamp();
        }

        public override void HandleTabControlOnSelectionChanged(ModelEditorTabItem selectedTabItem)
        {
            // Stored before navigating so GetSelectedComponentRegionName can later map the same
            // tab to its region.
            SelectedEditorTabItem = selectedTabItem;

            using (WaitCursor.StartWait())
            {
                // Each case navigates a tab-specific child editor into its region, and in the
                // callback sets this editor as its SourceEditor and refreshes it with the edited
                // ModelDefinition; any other tab type does nothing.
                switch (selectedTabItem.TabItemType)
                {
                    case ModelEditorTabItemType.BehaviorList:
                        NavigationService.Current.NavigateTo<IGrpcServiceProcessListEditorViewModel>(
                            RegionManager, RegionNames.ModelEditorBehaviorListTabRegion,
                            o =>
                            {
                                o.SourceEditor = this;
                                o.Refresh(ModelDefinition);
                            });
                        break;
                    case ModelEditorTabItemType.TagList:
                        NavigationService.Current.NavigateTo<IGrpcServiceReferenceTagListEditorViewModel>(
                            RegionManager, RegionNames.ModelEditorTagListTabRegion,
                            o =>
                            {
                                o.SourceEditor = this;
                                o.Refresh(ModelDefinition);
                            });
                        break;
                    case ModelEditorTabItemType.Reference:
                        NavigationService.Current.NavigateTo<IGrpcReferenceDetailListEditorViewModel>(
                            RegionManager, RegionNames.ServiceReferenceEditorReferenceTabRegion,
                            o =>
                            {
                                o.SourceEditor = this;
                                o.Refresh(ModelDefinition);
                            });
                        break;
                    case ModelEditorTabItemType.DataTransfer:
                        NavigationService.Current.NavigateTo<IGrpcServiceReferenceDataTransferListEditorViewModel>(
                            RegionManager, RegionNames.ServiceReferenceEditorDataTransferTabRegion,
                            o =>
                            {
                                o.SourceEditor = this;
                                o.Refresh(ModelDefinition);
                            });
                        break;
                    default:
                        break;
                }
            }
        }

        protected override void SaveServiceReference()
        {
            // The helper is given the model and SaveGrpcServiceReference as the callback, which
            // takes a batch change identifier.
            new RefactorableModelSaveHelper(OperatingContext).Save(ModelDefinition, SaveGrpcServiceReference);
        }

        protected void SaveGrpcServiceReference(Identifier batchChangeId)
        {
            // The component is saved first; the change monitor is then paused while RefreshModel
            // replaces the model with a fresh clone, and resumed after, so the reload happens
            // outside change monitoring.
            SaveComponent();

            ChangeMonitor.Pause();

            RefreshModel();

            ChangeMonitor.Resume();
        }

        protected override void TryRefreshView()
        {
            // Example: if this editor recorded timestamp T1 and the service now reports T2 later
            // than T1, it reloads only when the model is not dirty and has been saved at least
            // once, so pending or new edits are not overwritten.
            if (LastUpdateTimestamp < GrpcServiceReferenceDefinitionService.Current.LastUpdateTimestamp && !IsDirty && !HasNeverBeenSaved)
            {
                ChangeMonitor.Pause();
                TryRefresh();
                ChangeMonitor.Resume();
            }
        }

        protected override bool TryRefresh()
        {
            // Returns false when the id is no longer found in the service, leaving the current
            // model in place.
            _existingServiceReferenceDefinition = GrpcServiceReferenceDefinitionService.Current.FindById(ModelDefinition.Id);

            if (_existingServiceReferenceDefinition == null)
            {
                return false;
            }

            RefreshServiceReferenceDefinition();
            return true;
        }

        protected override void InitializeServiceReferenceDefinition(ServiceReferenceEditorNavigationParameters renravelNavigationParameters)
        {
            var id = renravelNavigationParameters.ServiceReferenceId;
            var name = renravelNavigationParameters.ServiceReferenceName;

            _existingServiceReferenceDefinition = GrpcServiceReferenceDefinitionService.Current.FindById(id);

            // An existing definition is edited as a clone; an unknown id creates a new definition
            // in the given library, tagged with the category name and marked dirty and never
            // saved, which also keeps TryRefreshView from reloading it.
            if (_existingServiceReferenceDefinition != null)
            {
                ModelDefinition = (IGrpcServiceReferenceDefinition)_existingServiceReferenceDefinition.Clone();

                SplitNamespace();
            }
            else
            {
                var library = LibraryDefinitionService.Current.FindById(renravelNavigationParameters.LibraryId);
                // The namespace is built from the navigation's namespace extension and the
                // library, typed as a gRPC service reference.
                var namespaceInfo = new NamespaceInfo(renravelNavigationParameters.NamespaceExtension, library, ModelType.GrpcServiceReference);

                ModelDefinition = new GrpcServiceReferenceDefinition(name, id, library.LibraryDco, namespaceInfo)
                {
                    Tags = { new Tag(renravelNavigationParameters.CategoryName, TagType.Category) }
                };
                IsDirty = true;
                HasNeverBeenSaved = true;
            }
        }

        protected override void RefreshServiceReferenceDefinition()
        {
            // Sets a fresh clone of the last loaded definition as the model, then splits its
            // namespace as InitializeServiceReferenceDefinition does.
            SetModelDefinition((IGrpcServiceReferenceDefinition)_existingServiceReferenceDefinition.Clone());
            SplitNamespace();
        }

        protected override string GetSelectedComponentRegionName()
        {
            // Mirrors the tab-to-region mapping used in HandleTabControlOnSelectionChanged; other
            // tab types yield null.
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
                    return null;
            }
        }

        protected override bool IsDuplicateNameDetected()
        {
            // The duplicate check is left to the service, given the edited model and the operating
            // context.
            return GrpcServiceReferenceDefinitionService.Current.IsDuplicateName(ModelDefinition, OperatingContext);
        }

        protected override void UpdateTimestamp()
        {
            LastUpdateTimestamp = GrpcServiceReferenceDefinitionService.Current.LastUpdateTimestamp;
        }

        #endregion public method(s)

        #region nonpublic method(s)

        protected override void ConfigureEvents()
        {
            // Base subscriptions are kept; each process event below then passes its affected
            // process to UpdateBehaviorListTab, and AutoCleanupAction pairs each subscription with
            // its UnsubscribeFrom.
            base.ConfigureEvents();

            AutoCleanupAction(
                delegate
                {
                    return GrpcServiceProcessAddedEvent.SubscribeUsing(
                        delegate (GrpcServiceProcessAddedEventData o)
                        {
                            UpdateBehaviorListTab(o.ServiceProcess);
                        });
                },
                GrpcServiceProcessAddedEvent.UnsubscribeFrom);

            AutoCleanupAction(
                delegate
                {
                    return GrpcServiceProcessDeletedEvent.SubscribeUsing(
                        delegate (GrpcServiceProcessDeletedEventData o)
                        {
                            UpdateBehaviorListTab(o.ServiceProcess);
                        });
                },
                GrpcServiceProcessDeletedEvent.UnsubscribeFrom);

            AutoCleanupAction(
                delegate
                {
                    return GrpcServiceProcessUpdatedEvent.SubscribeUsing(
                        delegate (GrpcServiceProcessUpdatedEventData o)
                        {
                            UpdateBehaviorListTab(o.ServiceProcess);
                        });
                },
                GrpcServiceProcessUpdatedEvent.UnsubscribeFrom);
        }

        #endregion nonpublic method(s)

        #endregion method(s)

        #region data element(s)

        /// <summary>
        /// Last definition loaded from the service; every refresh clones the model from it.
        /// </summary>
        private IGrpcServiceReferenceDefinition _existingServiceReferenceDefinition;

        #endregion data element(s)
    }
}
