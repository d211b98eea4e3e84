/*
 * Turns a data transfer change into an ordered collection of refactoring requests for the code
 * generated from that definition. CreateRefactoringRequests walks the change in a fixed order:
 * definition rename, property renames, property type changes, then property deletions. Each step
 * hands its task to the inherited TryAddRefactoringRequest together with the shared request
 * collection and operating context. Property renames are collected once and consulted again during
 * type changes, so a property that is renamed and retyped in the same change is addressed by its
 * old name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.Change;
using MiriRa.DataTransfer;
using MiriRa.Refactoring;
using MiriRa.TypeDefinition;

namespace Renravel.UI.Common.UserControls.Refactoring
{
    public class DataTransferDefinitionRefactoringRequestBuilder : RefactoringRequestBuilder<IDataTransferDefinition>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ObservableCollection<IRefactoringRequest> CreateRefactoringRequests(ChangeContainer modelChange,
            IDataTransferDefinition modelDefinition, IOperatingContext operatingContext)
        {
            // The cast assumes the container is a DataTransferChange; any other ChangeContainer
            // throws InvalidCastException here.
            var change = (DataTransferChange) modelChange;
            // The type definition is looked up with the same Id as the changed data transfer
            // definition, and every member task below targets it.
            ITypeDefinition relatedType = TypeDefinitionService.Current.FindById(change.Id);
            var requests = new ObservableCollection<IRefactoringRequest>();

            if (change.GetModelAttributeChange(ModelAttributeChangeIdType.Name) is { } nameChange)
            {
                var nameChangeDefinition = DataTransferDefinitionService.Current.FindById(change.Id);
                var previuousModelDefinitionName = (string) nameChange.FromValue;
                // An empty previous name yields no rename request, so such a change adds nothing
                // for the definition name.
                if (previuousModelDefinitionName.IsNotEmpty())
                {
                    string newModelDefinitionName = (string) nameChange.ToValue;
                    var task = new RenameDataTransferRefactoringTask(nameChangeDefinition, previuousModelDefinitionName,
                        newModelDefinitionName);
                    TryAddRefactoringRequest(task, requests, operatingContext);
                }
            }

            /* PropertyName */
            List<PropertyChange> processedNameChangesUsingDifferentSubTaks =
                change.GetPropertyNameUpdateChanges().ToList();
            // The rename changes are kept in a list because the data type loop below searches them
            // again by property Id.
            foreach (var propertyNameChange in processedNameChangesUsingDifferentSubTaks)
            {
                var attributeChange = propertyNameChange.GetAttributeChange(AttributeChangeIdType.Name);
                if (attributeChange is not null)
                {
                    var previousName = (string) attributeChange.FromValue;
                    string newName = (string) attributeChange.ToValue;
                    var renamePropertyTask = new RenameMemberRefactoringTask(relatedType, previousName, newName);
                    TryAddRefactoringRequest(renamePropertyTask, requests, operatingContext);
                }
            }

            /* DataType - PropertieType */
            foreach (var changedproperty in change.GetPropertyDataTypeUpdateChanges())
            {
                var attributeChange = changedproperty.GetAttributeChange(AttributeChangeIdType.DataType);
                if (attributeChange is not null)
                {
                    // Unlike the name changes, data type attribute values are Identifiers, which
                    // are resolved here to the old and new type definitions.
                    ITypeDefinition previousDatatype =
                        TypeDefinitionService.Current.FindById((Identifier) attributeChange.FromValue);
                    ITypeDefinition updatedDataType =
                        TypeDefinitionService.Current.FindById((Identifier) attributeChange.ToValue);

                    // The model already carries the new property name, and First throws
                    // InvalidOperationException if no property has the changed Id.
                    var propertyName = modelDefinition.Properties.First(property => property.Id == changedproperty.Id)
                        .Name;

                    // Example: a property renamed from Cost to Price and retyped in the same
                    // change reads Price from the model, finds its rename here, and the task is
                    // built with Cost.
                    var changedPropertyDetails = processedNameChangesUsingDifferentSubTaks
                        .FirstOrDefault(change => change.Id == changedproperty.Id);
                    if (changedPropertyDetails is not null)
                    {
                        var changedPropertyAttributeChange =
                            changedPropertyDetails.GetAttributeChange(AttributeChangeIdType.Name);
                        if (changedPropertyAttributeChange is not null)
                        {
                            // when refactoring the properoty type we have to use the name it has on the target code
                            propertyName = (string) changedPropertyAttributeChange.FromValue;
                        }
                    }


                    var changeMemberTypeTask = new ChangeMemberTypeRefactoringTask(relatedType, propertyName,
                        previousDatatype, updatedDataType);
                    TryAddRefactoringRequest(changeMemberTypeTask, requests, operatingContext);
                }
            }

            /* DeleteProperty */
            foreach (var deletedChange in change.PropertyChanges.Where(change =>
                change.ChangeType == ChangeType.Delete))
            {
                // A deleted property is named by the FromValue of its name attribute change;
                // deletions without one produce no request.
                var attributeChange = deletedChange.GetAttributeChange(AttributeChangeIdType.Name);
                if (attributeChange is not null)
                {
                    var deletedMemberName = (string) attributeChange.FromValue;
                    var task = new RemoveMemberRefactoringTask(relatedType, deletedMemberName,
                        deletedChange.Id);
                    TryAddRefactoringRequest(task, requests, operatingContext);
                }
            }

            return requests;
        }
    }
}
