/*
 * Specializes the generic property list editor for entity definitions. Editing a property opens a
 * modal property editor, and navigating follows an entity-typed or child-entity property to its
 * target model. Deleting asks for confirmation when any data entry holds a value for the property.
 * For reference and parent-reference columns it collects dependent data entries and stages copies
 * of affected models, without those entries, in the source editor's
 * ModelDefinitionsWithPendingChanges. Once the source editor is checked out and unlocked, the
 * property and its values are removed, data is synchronized and a Delete PropertyUpdatedEvent is
 * published.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common.Events;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Data;
using MiriRa.Entity;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using Renravel.UI.Common.UserControls.EntityEditorComponent;

namespace Renravel.UI.View.EntityEditor
{
    public class EntityPropertyListEditorViewModel
        : PropertyListEditorViewModel<IEntityDefinition>, IEntityPropertyListEditorViewModel
    {
        /// <summary>
        ///     Gets or sets the <see cref="IEntityEditorComponentSource" />.
        /// </summary>
        public new IEntityEditorComponentSource SourceEditor
        {
            // The direct cast throws if base.SourceEditor holds something other than an
            // IEntityEditorComponentSource; a null passes through as null.
            get => (IEntityEditorComponentSource)base.SourceEditor;

            set
            {
                // Changing is raised before the equality check, so assigning the same value raises
                // it and then returns without PropertyChanged.
                OnPropertyChanging();
                if (Equals(SourceEditor, value))
                {
                    return;
                }

                base.SourceEditor = value;
                OnPropertyChanged();
            }
        }

        public EntityPropertyListEditorViewModel(IPropertyListEditorView view)
            : base(view)
        {
        }

        protected override void EditProperty(EntityDefinitionProperty editedProperty)
        {
            using (WaitCursor.StartWait())
            {
                // The modal editor gets this model, the property and the same source editor, so
                // its edits apply to the model shown here.
                NavigationService.Current.NavigateTo<IEntityPropertyEditorViewModel>(
                    RegionNames.ViewBoundModalWindow,
                    viewModel =>
                        {
                            viewModel.ModelDefinition = ModelDefinition;
                            viewModel.Property = editedProperty;
                            viewModel.SourceEditor = SourceEditor;
                        });
            }
        }

        protected override void ExecuteNavigateToModelCommand(IEntityDataItem entityDataItem)
        {
            // Stays null unless one of the two property kinds below leads to an entity, in which
            // case no navigation happens.
            IEntityDefinition navigateToModel = null;

            if (entityDataItem is SimpleEntityDefinitionProperty simpleEntityDefinitionProperty)
            {
                // Simple properties lead somewhere only when their inner type is an entity, looked
                // up by that type's id; a null lookup result is caught by the check below.
                if (simpleEntityDefinitionProperty.DataType.InnerTypeDefinition.IsEntity())
                {
                    navigateToModel =
                        EntityDefinitionService.Current.FindById(
                            simpleEntityDefinitionProperty.DataType.InnerTypeDefinition.Id);
                }
            }
            else if (entityDataItem is ChildEntityDefinitionProperty childEntityDefinitionProperty)
            {
                navigateToModel = childEntityDefinitionProperty.ChildEntityDefinition;
            }

            if (navigateToModel != null)
            {
                ModelNavigationService.Current.Navigate(navigateToModel, OperatingContext);
            }
        }

        protected override void DeleteProperty(EntityDefinitionProperty property)
        {
            if (property != null)
            {
                // This model always starts in the list. The same two lists are handed to the
                // dependency service for every qualifying data entry.
                var changedEntities = new List<IEntityDefinition>
                                          {
                                              ModelDefinition,
                                          };

                // Remove data entries if the value type is a reference or parent reference, because we can't
                // guarantee the referenced data entry has a cross refernece to this delete data entry
                var dataEntriesToRemove = new List<DataEntry>();

                foreach (var dataEntry in ModelDefinition.DataEntries)
                {
                    var dataValueColumnType = EntityDefinitionService.Current.GetDataValueColumnType(property);
                    // Entries with no data value, or a value whose Value is null, are skipped for
                    // the dependency work.
                    if (dataEntry.DataValues[property.Id] != null && dataEntry.DataValues[property.Id].Value != null)
                    {
                        if (dataValueColumnType == DataValueColumnType.Reference ||
                            dataValueColumnType == DataValueColumnType.ParentReference)
                        {
                            DataEntryEntryDependencyEvaluationService.Current.GetDataEntryDependencies(
                                dataEntry.DataValues[property.Id], property, dataEntriesToRemove, changedEntities);

                            // This covers the scenario when at least one of the models with a pending delete is currently opened by someone else
                            if (AreAllModelsAvailableForCheckout(changedEntities))
                            {
                                // Each affected model is checked out if it needs check-in, then
                                // cloned, and its dependent entries are removed from the clone.
                                foreach (var changedEntity in changedEntities)
                                {
                                    if (GetVersionControlStatus(changedEntity).VersionControlStatus
                                       .HasFlag(VersionControlStatus.CheckInRequired))
                                    {
                                        LibraryDefinitionService.Current.CheckOut(
                                            changedEntity,
                                            ProjectDefinition.Current);
                                    }

                                    // Status is read again because the checkout above may have
                                    // changed it.
                                    if (GetVersionControlStatus(changedEntity).VersionControlStatus.IsChangeAllowed())
                                    {
                                        // The removals below are applied to the clone, and the
                                        // clone is what gets staged.
                                        var copyEntityModelDefinition = (IEntityDefinition)changedEntity.Clone();

                                        foreach (var entryToRemove in dataEntriesToRemove)
                                        {
                                            // Only entries owned by this model are removed from
                                            // its copy; entries owned by other models are handled
                                            // when the loop reaches those models.
                                            if (entryToRemove.Owner.Id == copyEntityModelDefinition.Id)
                                            {
                                                copyEntityModelDefinition.DataEntries.Remove(entryToRemove);
                                            }
                                        }

                                        // The staging dictionary is keyed by model id, so a later
                                        // clone of the same model replaces an earlier one.
                                        SourceEditor.ModelDefinitionsWithPendingChanges[
                                            copyEntityModelDefinition.Id] =
                                            copyEntityModelDefinition;
                                    }
                                }
                            }
                        }
                    }

                }

                // If the source editor is still locked after checkout, nothing below runs and no
                // event is published, though copies staged above remain.
                SourceEditor.CheckOut();
                if (!SourceEditor.IsLocked)
                {
                    // The value and the property id are stripped from every entry of this model
                    // after checkout released the lock.
                    foreach (var dataEntry in ModelDefinition.DataEntries)
                    {
                        dataEntry.DataValues.Remove(dataEntry.DataValues[property.Id]);
                        dataEntry.RemovePropertyId(property.Id);
                    }

                    // The property leaves the model only after every entry has dropped its value
                    // and id.
                    ModelDefinition.Properties.RemoveManagedProperty(property);

                    SynchronizeData();

                    // Subscribers receive the model id, the deleted property and
                    // PropertyChangeType.Delete.
                    CompositeEventBase<PropertyUpdatedEvent, PropertyUpdatedEventData>.PublishEvent(
                        new PropertyUpdatedEventData(
                            ModelDefinition.Id,
                            property,
                            null,
                            PropertyChangeType.Delete));
                }
            }
        }

        protected override void ExecuteDeletePropertyCommand(IEntityDataItem deletedItem)
        {
            // Items that are not EntityDefinitionProperty leave the selection null, and the method
            // then does nothing.
            SourceEditor.SelectedProperty = deletedItem as EntityDefinitionProperty;

            if (SourceEditor.SelectedProperty != null)
            {
                var definitionProperty = SourceEditor.SelectedProperty as EntityDefinitionProperty;

                // display confirmation dialog only in case of data entry exists and property has value
                if (ModelDefinition.DataEntries.IsNotEmpty() &&
                    ModelDefinition.DataEntries.Any(
                        dataEntry => dataEntry.DataValues[definitionProperty.Id] != null &&
                                     dataEntry.DataValues[definitionProperty.Id].Value != null))
                {
                    ConfirmationDialogService.Current.Show(
                        ConfirmationType.YesNo,
                        "Do you want to delete this property?",
                        "Deleting this property may result in data loss.",
                        result =>
                            {
                                if (result.ConfirmationResultType == ConfirmationResultType.Confirm)
                                {
                                    // The selection is read again when the user confirms, so the
                                    // property selected at that moment is the one deleted.
                                    definitionProperty = SourceEditor.SelectedProperty as EntityDefinitionProperty;
                                    DeleteProperty(definitionProperty);
                                }
                            });
                }
                else
                {
                    DeleteProperty(definitionProperty);
                }
            }
        }
    }
}
