/*
 * Converts the change set recorded for one entity into an ordered collection of refactoring
 * requests, one for each detected rename, data type change, removal or relationship change.
 * CreateRefactoringRequests casts the incoming container to EntityChange and resolves the entity's
 * type definition once. It then hands that definition and a single shared result collection to
 * each private Add helper, and each helper appends through the inherited TryAddRefactoringRequest.
 * The property rename step must run before the type change step, because it returns the name
 * updates that the type change step uses to recover a property's previous name. Enumeration
 * entities also get requests for renamed and deleted entries.
 */
using System;
using Renravel.Common.Identifiers;
using MiriRa.Change;
using MiriRa.Refactoring;
using MiriRa.TypeDefinition;
using System.Linq;

namespace Renravel.UI.Common.UserControls.Refactoring
{
    /// <summary>
    /// CreateRefactoringRequests is the only override here; every private helper below appends to
    /// the collection it is given instead of returning its own requests.
    /// </summary>
    public class EntityDefinitionRefactoringRequestBuilder : RefactoringRequestBuilder<MiriRa.Entity.IEntityDefinition>
    {
        #region Overrides
        protected override System.Collections.ObjectModel.ObservableCollection<IRefactoringRequest> CreateRefactoringRequests(ChangeContainer modelChange, MiriRa.Entity.IEntityDefinition modelDefinition, MiriRa.BoundedContext.IOperatingContext operatingContext)
        {
            // The cast throws InvalidCastException when the container is not an EntityChange, so
            // callers must pass the change recorded for an entity.
            EntityChange change = (EntityChange)modelChange;
            // This type definition, found by the change's Id, is the target of every member-level
            // and enum task; the model rename and relationship tasks are built from entity
            // definitions instead.
            ITypeDefinition typeDefinition = TypeDefinitionService.Current.FindById(modelChange.Id);

            System.Collections.ObjectModel.ObservableCollection<IRefactoringRequest> result = new System.Collections.ObjectModel.ObservableCollection<IRefactoringRequest>();
            // The call order fixes the order of requests in the result: model rename, property
            // renames, type changes, removals, relationship changes, then enum entries.
            AddModelRenameRequest(change, result, operatingContext);
            System.Collections.Generic.List<PropertyChange> propertyNameUpdateChanges = AddPropertyRenameRequests(change, typeDefinition, result, operatingContext);
            AddPropertyTypeChangeRequests(change, propertyNameUpdateChanges, typeDefinition, result, modelDefinition, operatingContext);
            AddPropertyRemoveRequests(change, typeDefinition, result, operatingContext);
            AddPropertyRelationshipChangeRequests(change, result, modelDefinition, operatingContext);

            // Only enumeration entities reach the entry steps, which need the enumeration-specific
            // definition for filtering.
            if (modelDefinition is MiriRa.Enumeration.IEnumerationEntityDefinition enumerationEntityDefinitionLocal)
            {
                AddEnumEntryRenameRequests(change, operatingContext, enumerationEntityDefinitionLocal, typeDefinition, result);
                AddEnumEntryRemoveRequests(change, operatingContext, enumerationEntityDefinitionLocal, typeDefinition, result);
            }

            return result;
        }

        private void AddModelRenameRequest(EntityChange change, System.Collections.ObjectModel.ObservableCollection<IRefactoringRequest> result, MiriRa.BoundedContext.IOperatingContext operatingContext)
        {
            // Without a Name model attribute change the entity was not renamed and no request is
            // added.
            ModelAttributeChange modelNameChange = change.GetModelAttributeChange(ModelAttributeChangeIdType.Name);

            if (modelNameChange != null)
            {
                // The rename task is built from the definition fetched by the change's Id, not
                // from the modelDefinition passed to CreateRefactoringRequests.
                MiriRa.Entity.IEntityDefinition modelDefinition = MiriRa.Entity.EntityDefinitionService.Current.FindById(change.Id);

                string modelNameFrom = (string)modelNameChange.FromValue;

                // When the previous name fails the IsNotEmpty check there is nothing to rename
                // from, so no request is added.
                if (modelNameFrom.IsNotEmpty())
                {
                    string modelNameTo = (string)modelNameChange.ToValue;

                    RenameEntityRefactoringTask refactoringTask = new RenameEntityRefactoringTask(modelDefinition, modelNameFrom, modelNameTo);
                    TryAddRefactoringRequest(refactoringTask, result, operatingContext, true);
                }
            }
        }

        private System.Collections.Generic.List<PropertyChange> AddPropertyRenameRequests(EntityChange change, ITypeDefinition typeDefinition, System.Collections.ObjectModel.ObservableCollection<IRefactoringRequest> result, MiriRa.BoundedContext.IOperatingContext operatingContext)
        {
            // ToList materialises the query once, so this loop and the later search in
            // AddPropertyTypeChangeRequests see the same items.
            System.Collections.Generic.List<PropertyChange> propertyNameUpdateChanges = change.GetPropertyNameUpdateChanges().ToList();

            foreach (PropertyChange propertyChange in propertyNameUpdateChanges)
            {
                // A change without a Name attribute change adds no request here, but it stays in
                // the returned list.
                AttributeChange nameChange = propertyChange.GetAttributeChange(AttributeChangeIdType.Name);

                if (nameChange != null)
                {
                    string nameFrom = (string)nameChange.FromValue;
                    string nameTo = (string)nameChange.ToValue;

                    // For example, a property renamed from "Title" to "Heading" yields a task over
                    // this type definition with those two names.
                    RenameMemberRefactoringTask refactoringTask = new RenameMemberRefactoringTask(typeDefinition, nameFrom, nameTo);
                    TryAddRefactoringRequest(refactoringTask, result, operatingContext, true);
                }
            }

            return propertyNameUpdateChanges;
        }

        private void AddPropertyTypeChangeRequests(EntityChange change, System.Collections.Generic.List<PropertyChange> propertyNameUpdateChanges, ITypeDefinition typeDefinition, System.Collections.ObjectModel.ObservableCollection<IRefactoringRequest> result, MiriRa.Entity.IEntityDefinition modelDefinition, MiriRa.BoundedContext.IOperatingContext operatingContext)
        {
            foreach (PropertyChange propertyChange in change.GetPropertyDataTypeUpdateChanges())
            {
                AttributeChange dataTypeChange = propertyChange.GetAttributeChange(AttributeChangeIdType.DataType);

                if (dataTypeChange != null)
                {
                    // The change stores data types as Identifier values; both the old and the new
                    // type are resolved to definitions before the task is built.
                    ITypeDefinition propertyDataTypeFrom = TypeDefinitionService.Current.FindById((Identifier)dataTypeChange.FromValue);
                    ITypeDefinition propertyDataTypeTo = TypeDefinitionService.Current.FindById((Identifier)dataTypeChange.ToValue);

                    // First throws if the definition has no property with this Id; the name found
                    // here is the current one and may already be the renamed one.
                    string propertyName = modelDefinition.Properties.First(property => property.Id == propertyChange.Id).Name;

                    // Example: a property renamed from "Price" to "Cost" and retyped in the same
                    // change is found as "Cost" above, and this lookup replaces it with "Price".
                    PropertyChange propertyNameUpdateChange = propertyNameUpdateChanges.FirstOrDefault(nameUpdateChange => nameUpdateChange.Id == propertyChange.Id);
                    if (propertyNameUpdateChange != null)
                    {
                        AttributeChange attributeChange = propertyNameUpdateChange.GetAttributeChange(AttributeChangeIdType.Name);
                        if (attributeChange != null)
                        {
                            propertyName = (string)attributeChange.FromValue; //use the OLD name, otherwise the change won't be found.
                        }
                    }

                    ChangeMemberTypeRefactoringTask refactoringTask = new ChangeMemberTypeRefactoringTask(typeDefinition, propertyName, propertyDataTypeFrom, propertyDataTypeTo);
                    TryAddRefactoringRequest(refactoringTask, result, operatingContext, true);
                }
            }
        }

        private void AddPropertyRemoveRequests(EntityChange change, ITypeDefinition typeDefinition, System.Collections.ObjectModel.ObservableCollection<IRefactoringRequest> result, MiriRa.BoundedContext.IOperatingContext operatingContext)
        {
            // Only Delete changes count here; the member's name is taken from the FromValue of its
            // Name attribute change, and its Id is passed as well.
            foreach (PropertyChange propertyChange in change.PropertyChanges.Where(candidate => candidate.ChangeType == ChangeType.Delete))
            {
                AttributeChange nameChange = propertyChange.GetAttributeChange(AttributeChangeIdType.Name);

                if (nameChange != null)
                {
                    string nameFrom = (string)nameChange.FromValue;

                    RemoveMemberRefactoringTask refactoringTask = new RemoveMemberRefactoringTask(typeDefinition, nameFrom, propertyChange.Id);
                    TryAddRefactoringRequest(refactoringTask, result, operatingContext, true);
                }
            }
        }

        private void AddPropertyRelationshipChangeRequests(EntityChange change, System.Collections.ObjectModel.ObservableCollection<IRefactoringRequest> result, MiriRa.Entity.IEntityDefinition modelDefinition, MiriRa.BoundedContext.IOperatingContext operatingContext)
        {
            // Update changes are filtered here, and an Update that does not touch ContainmentType
            // adds nothing.
            foreach (PropertyChange propertyChange in change.PropertyChanges.Where(candidate => candidate.ChangeType == ChangeType.Update)) //update change detected...
            {
                AttributeChange relationshipAttributeChange = propertyChange.GetAttributeChange(AttributeChangeIdType.ContainmentType);

                if (relationshipAttributeChange != null) //... of the relationship property
                {
                    // The property is read from the current definition by Id, and the task
                    // receives the definition and property instead of from and to values.
                    MiriRa.Entity.EntityDefinitionProperty property = modelDefinition.Properties[propertyChange.Id];

                    var refactoringTask = new ChangeMemberRelationshipStatusRefactoringTask(modelDefinition, property);
                    TryAddRefactoringRequest(refactoringTask, result, operatingContext, true);
                }
            }
        }

        private void AddEnumEntryRenameRequests(EntityChange change, MiriRa.BoundedContext.IOperatingContext operatingContext, MiriRa.Enumeration.IEnumerationEntityDefinition enumerationEntityDefinitionLocal, ITypeDefinition typeDefinition, System.Collections.ObjectModel.ObservableCollection<IRefactoringRequest> result)
        {
            // Only entries whose key value changed for this enumeration are returned, and each
            // pair of old and new keys becomes one rename.
            foreach (DataEntryChange enumerationDataEntryChange in change.GetEnumerationEntryKeyValueChanges(enumerationEntityDefinitionLocal))
            {
                var enumerationDataValueChange = enumerationDataEntryChange.GetEnumerationKeyValueChange(enumerationEntityDefinitionLocal);

                if (enumerationDataValueChange != null)
                {
                    string fromValue = (string)enumerationDataValueChange.FromValue;
                    string toValue = (string)enumerationDataValueChange.ToValue;

                    var refactoringTask = new RenameEnumEntryRefactoringTask(typeDefinition, fromValue, toValue);
                    TryAddRefactoringRequest(refactoringTask, result, operatingContext, true);
                }
            }
        }

        private void AddEnumEntryRemoveRequests(EntityChange change, MiriRa.BoundedContext.IOperatingContext operatingContext, MiriRa.Enumeration.IEnumerationEntityDefinition enumerationEntityDefinitionLocal, ITypeDefinition typeDefinition, System.Collections.ObjectModel.ObservableCollection<IRefactoringRequest> result)
        {
            foreach (DataEntryChange enumerationDataEntryChange in change.GetEnumerationEntryDeleteChanges())
            {
                // A deleted entry's key is the data value whose Id.Value equals the name of the
                // enumeration property; an entry without such a value adds no request.
                var enumerationDataValueChange = enumerationDataEntryChange.DataValueChanges.FirstOrDefault(valueChange => valueChange.Id.Value == enumerationEntityDefinitionLocal.EnumerationProperty.Name);

                if (enumerationDataValueChange != null)
                {
                    var fromValue = (string)enumerationDataValueChange.FromValue;

                    // The task gets the old key and the enumeration definition along with the type
                    // definition.
                    var refactoringTask = new RemoveEnumEntryRefactoringTask(typeDefinition, fromValue, enumerationEntityDefinitionLocal);
                    TryAddRefactoringRequest(refactoringTask, result, operatingContext, true);
                }
            }
        }

        #endregion
    }
}
