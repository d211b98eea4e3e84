/*
 * Reads a ProcessChange and queues one refactoring request per real change, in a fixed order:
 * parameter renames, parameter data type changes, parameter variable type changes, parameter
 * removals, then the process rename. Attribute changes whose old and new values are equal are
 * skipped, but removals are always queued. Every request goes through TryAddRefactoringRequest
 * with true as the last argument, except removals, which pass false.
 */
using System;
using System.Collections.ObjectModel;
using MiriRa.BoundedContext;
using MiriRa.Change;
using MiriRa.Process;
using MiriRa.Refactoring;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;

namespace Renravel.UI.Common.UserControls.Refactoring
{
  /// <summary>
  /// Turns a process change into refactoring requests for parameter renames, data type and variable
  /// type changes, parameter removals and a rename of the process itself. Parameters are named by the
  /// name they had before the change, the one other artifacts know.
  /// </summary>
  public class ProcessDefinitionRefactoringRequestBuilder : RefactoringRequestBuilder<IProcessDefinition>
  {
    protected override ObservableCollection<IRefactoringRequest> CreateRefactoringRequests(ChangeContainer modelChange,
      IProcessDefinition modelDefinition, IOperatingContext operatingContext)
    {
      // The change must be a ProcessChange, and any other ChangeContainer type throws
      // InvalidCastException here.
      var processChange = (ProcessChange) modelChange;
      var refactoringRequests = new ObservableCollection<IRefactoringRequest>();

      foreach (ParameterChange parameterChange in processChange.GetParameterNameUpdateChanges())
      {
        var nameChange = parameterChange.GetAttributeChange(ParameterAttributeChangeIdType.VariableName);
        // The static Equals copes with null on either side, so renaming a parameter back to its
        // old name queues nothing.
        if (!Equals(nameChange.FromValue, nameChange.ToValue))
          TryAddRefactoringRequest(new RenameParameterRefactoringTask(modelDefinition, (string) nameChange.FromValue, (string) nameChange.ToValue, parameterChange.Id),
            refactoringRequests, operatingContext, true);
      }

      foreach (ParameterChange parameterChange in processChange.GetParameterTypeUpdateChanges())
      {
        var typeChange = parameterChange.GetAttributeChange(ParameterAttributeChangeIdType.DataType);
        // A parameter that is both renamed and retyped is named here by its old name: if it is
        // renamed from a to b, the type task still gets a.
        if (!Equals(typeChange.FromValue, typeChange.ToValue))
          TryAddRefactoringRequest(new ChangeParameterTypeRefactoringTask(modelDefinition, PreviousName(parameterChange),
            (ITypeDefinition) typeChange.FromValue, (ITypeDefinition) typeChange.ToValue, parameterChange.Id), refactoringRequests, operatingContext, true);
      }

      foreach (ParameterChange parameterChange in processChange.GetParameterVariableTypeUpdateChanges())
      {
        var variableTypeChange = parameterChange.GetAttributeChange(ParameterAttributeChangeIdType.VariableType);
        if (!Equals(variableTypeChange.FromValue, variableTypeChange.ToValue))
          TryAddRefactoringRequest(new ChangeParameterVariableTypeRefactoringTask(modelDefinition, PreviousName(parameterChange),
            (VariableType) variableTypeChange.FromValue, (VariableType) variableTypeChange.ToValue, parameterChange.Id), refactoringRequests, operatingContext, true);
      }

      // Deletions need no equality check, so each delete change queues a removal.
      foreach (ParameterChange parameterChange in processChange.GetParameterDeleteChanges())
      {
        TryAddRefactoringRequest(new RemoveParameterRefactoringTask(modelDefinition, PreviousName(parameterChange), parameterChange.Id),
          refactoringRequests, operatingContext, false);
      }

      var processNameChange = processChange.GetModelAttributeChange(ModelAttributeChangeIdType.Name);
      // No rename is queued when the name did not change or when its previous value fails
      // IsNotEmpty.
      if (processNameChange != null && ((string) processNameChange.FromValue).IsNotEmpty())
      {
        TryAddRefactoringRequest(new RenameProcessRefactoringTask(modelDefinition, (string) processNameChange.FromValue, (string) processNameChange.ToValue),
          refactoringRequests, operatingContext, true);
      }

      return refactoringRequests;
    }

    /// <summary>
    /// Reads the VariableName attribute change without a null check, so every parameter change
    /// passed here must carry one.
    /// </summary>
    private static string PreviousName(ParameterChange parameterChange)
    {
      return (string) parameterChange.GetAttributeChange(ParameterAttributeChangeIdType.VariableName).FromValue;
    }
  }
}
