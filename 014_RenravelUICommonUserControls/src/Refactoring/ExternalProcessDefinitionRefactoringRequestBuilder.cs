/*
 * Turns an external process change into refactoring requests against the external process
 * definition itself. CreateRefactoringRequests handles parameter renames, parameter type changes,
 * parameters whose name and type both changed, and parameter deletions, then finally the process
 * rename. It passes each task to the inherited TryAddRefactoringRequest with the shared collection
 * and operating context. The rename changes are collected once and reused by
 * ExtractParamerReference, so a type change on a renamed parameter refers to the parameter by its
 * previous name. The last two parameter loops pass an extra false argument to
 * TryAddRefactoringRequest.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using MiriRa.BoundedContext;
using MiriRa.Change;
using MiriRa.ExternalService;
using MiriRa.Refactoring;
using MiriRa.TypeDefinition;
using MiriRa.WebService;

namespace Renravel.UI.Common.UserControls.Refactoring
{
    public class ExternalProcessDefinitionRefactoringRequestBuilder : RefactoringRequestBuilder<IExternalProcessDefinition>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ObservableCollection<IRefactoringRequest> CreateRefactoringRequests(ChangeContainer modelChange,
            IExternalProcessDefinition modelDefinition, IOperatingContext operatingContext)
        {
            // The cast assumes the container is an ExternalProcessChange; any other type throws
            // InvalidCastException.
            var change = (ExternalProcessChange)modelChange;
            var requests = new ObservableCollection<IRefactoringRequest>();
            
            /* PropertyName */
            List<ExternalProcessParameterChange> changesProcessedUsingDifferentSubTasks = change.GetParameterNameUpdateChanges().ToList();
            // The list is kept because ExtractParamerReference searches it again for each
            // parameter type change.
            foreach (var parameterNameChange in changesProcessedUsingDifferentSubTasks)
            {
                var attributeChange =
                    parameterNameChange.GetAttributeChange(ExternalProcessParameterAttributeChangeIdType
                        .Name);
                if (attributeChange is not null)
                {
                    string previousName = (string)attributeChange.FromValue;
                    string newName = (string)attributeChange.ToValue;
                    // The parameter Id is found by matching the new name, since the definition
                    // already holds the renamed parameter; First throws InvalidOperationException
                    // if none of the input or output parameters has that name.
                    var  parameterId = modelDefinition.RetrieveInputOutputParameters().First(parameter => parameter.Name == newName).Id;

                    var renameParameterTask =
                        new RenameExternalParameterRefactoringTask(modelDefinition, previousName, newName, parameterId);
                    TryAddRefactoringRequest(renameParameterTask, requests, operatingContext);
                }
            }
            
            /* DataType - PropertieType */
            foreach (var changedParameter in change.GetParameterTypeUpdateChanges().ToList())
            {
                var attributeChange =
                    changedParameter.GetAttributeChange(ExternalProcessParameterAttributeChangeIdType.DataType);
                if (attributeChange is not null)
                {
                    // Here the attribute values are the type definitions themselves, cast directly
                    // rather than resolved from identifiers.
                    var previousDatatype = (ITypeDefinition)attributeChange.FromValue;
                    var updatedDataType = (ITypeDefinition)attributeChange.ToValue;
                    
                    var    parameterName = ExtractParamerReference(modelDefinition, changesProcessedUsingDifferentSubTasks, changedParameter);
                    
                    // The task receives the Id of the data type attribute change, not the
                    // parameter Id.
                    var changeMemberTypeTask = new ChangeExternalProcessParameterDataTypeRefactoringTask(modelDefinition, parameterName, previousDatatype,
                        updatedDataType, attributeChange.Id);
                    
                    TryAddRefactoringRequest(changeMemberTypeTask, requests, operatingContext);
                }
            }
            
            
            foreach (var changedparameter in change.GetParameterUpdateChanges())
            {
                var dataTypeIdAttributeChange =
                    changedparameter.GetAttributeChange(ExternalProcessParameterAttributeChangeIdType.DataType);

                if (dataTypeIdAttributeChange is not null)
                {
                    var previousDatatype = (ITypeDefinition)dataTypeIdAttributeChange.FromValue;
                    var updatedDataType = (ITypeDefinition)dataTypeIdAttributeChange.ToValue;
                    var referenceChange = changedparameter.GetAttributeChange(ExternalProcessParameterAttributeChangeIdType.Name);
                    var dataTypeAttributeChange =
                        changedparameter.GetAttributeChange(ExternalProcessParameterAttributeChangeIdType.DataType);
                
                
                    // A request is added only for an updated parameter whose change holds both a
                    // name and a data type attribute change; it addresses the parameter by its
                    // previous name and passes the name change's Id.
                    if (referenceChange is not null && dataTypeAttributeChange is not null)
                    {
                        string previousRef = (string)referenceChange.FromValue;
                    
                        var task = new ChangeExternalProcessParameterDataTypeRefactoringTask(modelDefinition,
                            previousRef, previousDatatype,
                            updatedDataType, referenceChange.Id);
                        TryAddRefactoringRequest(task, requests, operatingContext, false);
                    }
                }
            }
            
            /* DeleteProperty */
            foreach (var deletedChange in change.GetParameterDeleteChanges())
            {
                // A deletion adds a request only when its change carries both a name and a data
                // type attribute change; the task gets the removed name from the name change's
                // FromValue and that change's Id.
                var attributeChange =
                    deletedChange.GetAttributeChange(ExternalProcessParameterAttributeChangeIdType.Name);
                
                var dataTypeChange = deletedChange.GetAttributeChange(ExternalProcessParameterAttributeChangeIdType.DataType);
                if (attributeChange is not null && dataTypeChange is not null)
                {
                    var deletedMemberName = (string)attributeChange.FromValue;
                    var task = new RemoveExternalProcessParameterRefactoringTask(modelDefinition, 
                        deletedMemberName, 
                        attributeChange.Id);
                    
                    TryAddRefactoringRequest(task, requests, operatingContext, false);
                }
            }
            
            
            // The process rename is added after all parameter requests, and an empty previous name
            // adds none.
            if (change.GetModelAttributeChange(ModelAttributeChangeIdType.Name) is { } nameChange)
            {
                var previuousModelDefinitionName = (string)nameChange.FromValue;
                if (previuousModelDefinitionName.IsNotEmpty())
                {
                    string newModelDefinitionName = (string)nameChange.ToValue;
                    var task = new RenameExternalProcessRefactoringTask(modelDefinition,
                        previuousModelDefinitionName, newModelDefinitionName);
                    TryAddRefactoringRequest(task, requests, operatingContext);
                }
            }
            
            return requests;
        }

        /// <summary>
        /// Looks up the parameter's current name in the definition by Id; First throws
        /// InvalidOperationException if it is absent. If the same parameter also appears among the
        /// rename changes with a name attribute change, its previous name replaces the current one.
        /// Example: a parameter renamed from total to amount and retyped returns total.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string ExtractParamerReference(IExternalProcessDefinition modelDefinition, IEnumerable<ExternalProcessParameterChange> changesProcessedUsingDifferentSubTasks,
            ExternalProcessParameterChange changedParameter)
        {
            var parameterReference = modelDefinition.RetrieveInputOutputParameters().First(property => property.Id == changedParameter.Id).Name;
                    
            var changedParameterName = changesProcessedUsingDifferentSubTasks.FirstOrDefault(change => change.Id == changedParameter.Id);
                    
            if (changedParameterName is not null)
            {
                var referenceChange = changedParameterName.GetAttributeChange(ExternalProcessParameterAttributeChangeIdType.Name);
                if (referenceChange is not null)
                {
                    // when refactoring the properoty type we have to use the name it has on the target code
                    parameterReference = (string)referenceChange.FromValue;
                }
            }

            return parameterReference;
        }
    }
}
