/*
 * Converts the change set recorded for one query service into an ordered collection of refactoring
 * requests for a service rename and for property renames, data type changes and removals.
 * CreateRefactoringRequests casts the container to QueryServiceChange, resolves the service's type
 * definition once, and lets each private helper append to one shared result through
 * TryAddRefactoringRequest. The property rename step returns its name updates, and the type change
 * step uses them to recover old property names, so the two calls must stay in that order.
 */
using System;
using Renravel.Common.Identifiers;
using MiriRa.Change;
using MiriRa.Refactoring;
using MiriRa.TypeDefinition;
using System.Linq;

namespace Renravel.UI.Common.UserControls.Refactoring
{
    public class QueryServiceDefinitionRefactoringRequestBuilder : RefactoringRequestBuilder<MiriRa.QueryService.IQueryServiceDefinition>
    {
        #region Overrides
        protected override System.Collections.ObjectModel.ObservableCollection<IRefactoringRequest> CreateRefactoringRequests(ChangeContainer modelChange, MiriRa.QueryService.IQueryServiceDefinition modelDefinition, MiriRa.BoundedContext.IOperatingContext operatingContext)
        {
            // The cast throws InvalidCastException unless the container is a QueryServiceChange.
            QueryServiceChange change = (QueryServiceChange)modelChange;
            // Every member-level task below targets this type definition, found by the change's
            // Id.
            ITypeDefinition typeDefinition = TypeDefinitionService.Current.FindById(modelChange.Id);

            System.Collections.ObjectModel.ObservableCollection<IRefactoringRequest> result = new System.Collections.ObjectModel.ObservableCollection<IRefactoringRequest>();
            // The requests end up in this order: service rename, property renames, type changes,
            // then removals.
            AddModelRenameRequest(change, result, operatingContext);
            System.Collections.Generic.List<PropertyChange> propertyNameUpdateChanges = AddPropertyRenameRequests(change, typeDefinition, result, operatingContext);
            AddPropertyTypeChangeRequests(change, propertyNameUpdateChanges, typeDefinition, result, modelDefinition, operatingContext);
            AddPropertyRemoveRequests(change, typeDefinition, result, operatingContext);
            return result;
        }

        private void AddModelRenameRequest(QueryServiceChange change, System.Collections.ObjectModel.ObservableCollection<IRefactoringRequest> result, MiriRa.BoundedContext.IOperatingContext operatingContext)
        {
            ModelAttributeChange modelNameChange = change.GetModelAttributeChange(ModelAttributeChangeIdType.Name);

            if (modelNameChange != null)
            {
                // The rename task is built from the definition fetched by the change's Id rather
                // than the modelDefinition parameter.
                MiriRa.QueryService.IQueryServiceDefinition modelDefinition = MiriRa.QueryService.QueryServiceDefinitionService.Current.FindById(change.Id);

                string modelNameFrom = (string)modelNameChange.FromValue;

                // When the previous name fails the IsNotEmpty check, no rename request is added.
                if (modelNameFrom.IsNotEmpty())
                {
                    string modelNameTo = (string)modelNameChange.ToValue;

                    RenameQueryServiceRefactoringTask refactoringTask = new RenameQueryServiceRefactoringTask(modelDefinition, modelNameFrom, modelNameTo);
                    TryAddRefactoringRequest(refactoringTask, result, operatingContext, true);
                }
            }
        }

        private System.Collections.Generic.List<PropertyChange> AddPropertyRenameRequests(QueryServiceChange change, ITypeDefinition typeDefinition, System.Collections.ObjectModel.ObservableCollection<IRefactoringRequest> result, MiriRa.BoundedContext.IOperatingContext operatingContext)
        {
            // The list is materialised once and returned, so AddPropertyTypeChangeRequests can
            // search it without re-running the query.
            System.Collections.Generic.List<PropertyChange> propertyNameUpdateChanges = change.GetPropertyNameUpdateChanges().ToList();

            foreach (PropertyChange propertyChange in propertyNameUpdateChanges)
            {
                // A change without a Name attribute change adds nothing here but is still
                // returned.
                AttributeChange nameChange = propertyChange.GetAttributeChange(AttributeChangeIdType.Name);

                if (nameChange != null)
                {
                    string nameFrom = (string)nameChange.FromValue;
                    string nameTo = (string)nameChange.ToValue;

                    RenameMemberRefactoringTask refactoringTask = new RenameMemberRefactoringTask(typeDefinition, nameFrom, nameTo);
                    TryAddRefactoringRequest(refactoringTask, result, operatingContext, true);
                }
            }

            return propertyNameUpdateChanges;
        }

        private void AddPropertyTypeChangeRequests(QueryServiceChange change, System.Collections.Generic.List<PropertyChange> propertyNameUpdateChanges, ITypeDefinition typeDefinition, System.Collections.ObjectModel.ObservableCollection<IRefactoringRequest> result, MiriRa.QueryService.IQueryServiceDefinition modelDefinition, MiriRa.BoundedContext.IOperatingContext operatingContext)
        {
            foreach (PropertyChange propertyChange in change.GetPropertyDataTypeUpdateChanges())
            {
                AttributeChange dataTypeChange = propertyChange.GetAttributeChange(AttributeChangeIdType.DataType);

                if (dataTypeChange != null)
                {
                    // The old and new data types are stored as Identifier values and are resolved
                    // to definitions here.
                    ITypeDefinition propertyDataTypeFrom = TypeDefinitionService.Current.FindById((Identifier)dataTypeChange.FromValue);
                    ITypeDefinition propertyDataTypeTo = TypeDefinitionService.Current.FindById((Identifier)dataTypeChange.ToValue);

                    // First throws when no property has this Id; the name it returns is the
                    // current, possibly renamed, one.
                    string propertyName = modelDefinition.Properties.First(property => property.Id == propertyChange.Id).Name;

                    // Example: a property renamed from "Filter" to "Criteria" and retyped is found
                    // as "Criteria" above, and this lookup swaps in "Filter".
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

        private void AddPropertyRemoveRequests(QueryServiceChange change, ITypeDefinition typeDefinition, System.Collections.ObjectModel.ObservableCollection<IRefactoringRequest> result, MiriRa.BoundedContext.IOperatingContext operatingContext)
        {
            // Only Delete changes are handled; the old name and the property Id go to the removal
            // task, and a change without a Name attribute change is skipped.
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

        #endregion
    }
}
