/*
 * Turns a recorded change set for a service process into refactoring requests. The incoming
 * container is cast to a service process change, and each kind of change it reports is translated
 * into a matching refactoring task: parameter renames, parameter type updates, general parameter
 * updates, parameter deletions and a rename of the process itself. Each task is offered to the
 * inherited TryAddRefactoringRequest, which collects accepted requests into one shared observable
 * collection. Parameter renames are processed first because their list of changes is passed on to
 * the two type-update passes, which need the names parameters had before the change set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Renravel.Common.Identifiers;
using MiriRa.Change;
using MiriRa.Refactoring;
using MiriRa.WebService;

namespace Renravel.UI.Common.UserControls.Refactoring
{
  public class ServiceProcessDefinitionRefactoringRequestBuilder :
    RefactoringRequestBuilder<IServiceProcessDefinition>
  {
    #region Methods

    /// <summary>
    /// Builds all requests for one change set in a fixed order; the cast below throws
    /// InvalidCastException if the container is not a ServiceProcessChange.
    /// </summary>
    protected override ObservableCollection<IRefactoringRequest> CreateRefactoringRequests(ChangeContainer modelChange,
      IServiceProcessDefinition modelDefinition, MiriRa.BoundedContext.IOperatingContext operatingContext)
    {
      var serviceProcessChange = (ServiceProcessChange)modelChange;
      var refactoringRequests = new ObservableCollection<IRefactoringRequest>();

      // Must run before the two type-update passes, since it returns the name-update changes they
      // use to recover pre-rename parameter names.
      var parameterNameUpdateChanges =
        CreateParameterNameUpdateRefactoringRequests(serviceProcessChange, modelDefinition, operatingContext,
          refactoringRequests);

      CreateParameterTypeUpdateRefactoringRequests(serviceProcessChange, modelDefinition, operatingContext,
        parameterNameUpdateChanges, refactoringRequests);

      CreateParameterUpdateRefactoringRequests(serviceProcessChange, modelDefinition, operatingContext,
        parameterNameUpdateChanges, refactoringRequests);

      CreateParameterDeleteRefactoringRequests(serviceProcessChange, modelDefinition, operatingContext,
        refactoringRequests);

      CreateServiceProcessRenameRefactoringRequests(serviceProcessChange, modelDefinition, operatingContext,
        refactoringRequests);
      return refactoringRequests;
    }

    /// <summary>
    /// Adds a rename task for every name-update change that carries a Name attribute change, and
    /// returns the full list of name-update changes, including ones without such an attribute, for
    /// the later passes.
    /// </summary>
    private List<ServiceParameterChange> CreateParameterNameUpdateRefactoringRequests(
      ServiceProcessChange serviceProcessChange,
      IServiceProcessDefinition modelDefinition,
      MiriRa.BoundedContext.IOperatingContext operatingContext,
      ObservableCollection<IRefactoringRequest> refactoringRequests)
    {
      List<ServiceParameterChange> parameterNameUpdateChanges =
        serviceProcessChange.GetParameterNameUpdateChanges().ToList();

      foreach (ServiceParameterChange parameterNameUpdateChange in parameterNameUpdateChanges)
      {
        ServiceParameterAttributeChange nameChange =
          parameterNameUpdateChange.GetAttributeChange(ServiceParameterAttributeChangeIdType.Name);
        if (nameChange != null)
        {
          string oldParameterName = (string) nameChange.FromValue;
          string newParameterName = (string) nameChange.ToValue;

          // Looks the parameter up by its new name, so the definition must already reflect the
          // rename; if no input or output parameter has that name, First throws
          // InvalidOperationException.
          Identifier parameterId = modelDefinition.RetrieveInputOutputParameters()
            .First(parameter => parameter.Name == newParameterName)
            .Id;

          var renameServiceParameterRefactoringTask =
            new RenameServiceParameterRefactoringTask(modelDefinition,
              oldParameterName, newParameterName, parameterId);
          TryAddRefactoringRequest(renameServiceParameterRefactoringTask, refactoringRequests, operatingContext, true);
        }
      }

      return parameterNameUpdateChanges;
    }

    /// <summary>
    /// Adds a type-change task for every type-update change that carries a DataType attribute
    /// change, passing that attribute change's own Id to the task.
    /// </summary>
    private void CreateParameterTypeUpdateRefactoringRequests(ServiceProcessChange serviceProcessChange,
      IServiceProcessDefinition modelDefinition, MiriRa.BoundedContext.IOperatingContext operatingContext,
      List<ServiceParameterChange> parameterNameUpdateChanges,
      ObservableCollection<IRefactoringRequest> refactoringRequests)
    {
      List<ServiceParameterChange> parameterTypeUpdateChanges =
        serviceProcessChange.GetParameterTypeUpdateChanges().ToList();
      foreach (ServiceParameterChange parameterTypeUpdateChange in parameterTypeUpdateChanges)
      {
        ServiceParameterAttributeChange typeChange =
          parameterTypeUpdateChange.GetAttributeChange(ServiceParameterAttributeChangeIdType.DataType);
        if (typeChange != null)
        {
          var oldParameterType = (MiriRa.TypeDefinition.ITypeDefinition) typeChange.FromValue;
          var newParameterType = (MiriRa.TypeDefinition.ITypeDefinition) typeChange.ToValue;

          // For example, if parameter id P was renamed from count to total and its type changed,
          // the definition now holds total but this returns count, the same name the rename task
          // receives as its old name.
          string parameterName = RetrieveParameterName(modelDefinition, parameterNameUpdateChanges, parameterTypeUpdateChange);

          var changeServiceParameterTypeRefactoringTask =
            new ChangeServiceParameterTypeRefactoringTask(modelDefinition, parameterName,
              oldParameterType, newParameterType, typeChange.Id);
          TryAddRefactoringRequest(changeServiceParameterTypeRefactoringTask, refactoringRequests, operatingContext,
            true);
        }
      }
    }

    /// <summary>
    /// Starts from the parameter's current name in the definition, found by matching ids, then
    /// replaces it with the pre-change name when the same parameter also has a name-update change
    /// with a Name attribute; First throws if no parameter has the change's id.
    /// </summary>
    private string RetrieveParameterName(IServiceProcessDefinition serviceProcessDefinition,
      IEnumerable<ServiceParameterChange> parameterNameUpdateChanges, ServiceParameterChange parameterTypeUpdateChange)
    {
      string parameterName = serviceProcessDefinition.RetrieveInputOutputParameters()
        .First(property => property.Id == parameterTypeUpdateChange.Id).Name;

      ServiceParameterChange parameterNameUpdatedChange =
        parameterNameUpdateChanges.FirstOrDefault(change =>
          change.Id == parameterTypeUpdateChange.Id);
      if (parameterNameUpdatedChange != null)
      {
        ServiceParameterAttributeChange nameChange =
          parameterNameUpdatedChange.GetAttributeChange(ServiceParameterAttributeChangeIdType.Name);
        if (nameChange != null)
        {
          parameterName = (string) nameChange.FromValue;
        }
      }

      return parameterName;
    }

    /// <summary>
    /// Adds a removal task for each delete change that carries a Name attribute change, using its
    /// from-value as the deleted parameter's name; deletes without that attribute produce nothing.
    /// Passes false as the last argument, unlike the rename and type-update passes.
    /// </summary>
    private void CreateParameterDeleteRefactoringRequests(ServiceProcessChange serviceProcessChange,
      IServiceProcessDefinition modelDefinition, MiriRa.BoundedContext.IOperatingContext operatingContext,
      ObservableCollection<IRefactoringRequest> refactoringRequests)
    {
      List<ServiceParameterChange> parameterDeleteChanges = serviceProcessChange.GetParameterDeleteChanges().ToList();
      foreach (ServiceParameterChange parameterDeleteChange in parameterDeleteChanges)
      {
        ServiceParameterAttributeChange nameChange =
          parameterDeleteChange.GetAttributeChange(ServiceParameterAttributeChangeIdType.Name);
        if (nameChange != null)
        {
          string parameterName = (string) nameChange.FromValue;

          var removeServiceParameterRefactoringTask =
            new RemoveServiceParameterRefactoringTask(modelDefinition, parameterName, nameChange.Id);
          TryAddRefactoringRequest(removeServiceParameterRefactoringTask, refactoringRequests, operatingContext,
            false);
        }
      }
    }

    /// <summary>
    /// Handles general parameter updates, adding a type-change task only when the change holds both
    /// a DataType and a Name attribute change and the old type refers to a model definition that is
    /// present and not flagged as missing.
    /// </summary>
    private void CreateParameterUpdateRefactoringRequests(ServiceProcessChange serviceProcessChange,
      IServiceProcessDefinition modelDefinition, MiriRa.BoundedContext.IOperatingContext operatingContext,
      List<ServiceParameterChange> parameterNameUpdateChanges,
      ObservableCollection<IRefactoringRequest> refactoringRequests)
    {
      List<ServiceParameterChange> parameterUpdateChanges = serviceProcessChange.GetParameterUpdateChanges().ToList();
      foreach (ServiceParameterChange parameterUpdateChange in parameterUpdateChanges)
      {
        ServiceParameterAttributeChange typeChange =
          parameterUpdateChange.GetAttributeChange(ServiceParameterAttributeChangeIdType.DataType);
        if (typeChange != null)
        {
          var oldParameterType = (MiriRa.TypeDefinition.ITypeDefinition) typeChange.FromValue;
          // A null ModelDefinition, or one marked IsMissingModel, on the old type skips this
          // change entirely, so no task is created even if a name change exists.
          if (oldParameterType.ModelDefinition != null && !oldParameterType.ModelDefinition.IsMissingModel)
          {
            var newParameterType = (MiriRa.TypeDefinition.ITypeDefinition) typeChange.ToValue;

            ServiceParameterAttributeChange nameChange =
              parameterUpdateChange.GetAttributeChange(ServiceParameterAttributeChangeIdType.Name);
            if (nameChange != null)
            {
              // Here the parameter name comes straight from the name attribute's from-value rather
              // than from RetrieveParameterName, and the name attribute change's Id is given to
              // the task.
              string oldParameterName = (string) nameChange.FromValue;

              var changeServiceParameterTypeRefactoringTask =
                new ChangeServiceParameterTypeRefactoringTask(modelDefinition, oldParameterName,
                  oldParameterType,
                  newParameterType, nameChange.Id);
              TryAddRefactoringRequest(changeServiceParameterTypeRefactoringTask, refactoringRequests,
                operatingContext, false);
            }
          }
        }
      }
    }

    /// <summary>
    /// Adds at most one task, renaming the service process itself, when the change set holds a
    /// model-level Name attribute change.
    /// </summary>
    private void CreateServiceProcessRenameRefactoringRequests(ServiceProcessChange serviceProcessChange,
      IServiceProcessDefinition modelDefinition, MiriRa.BoundedContext.IOperatingContext operatingContext,
      ObservableCollection<IRefactoringRequest> refactoringRequests)
    {
      ModelAttributeChange nameChange =
        serviceProcessChange.GetModelAttributeChange(ModelAttributeChangeIdType.Name);
      if (nameChange != null)
      {
        var oldServiceProcessName = (string) nameChange.FromValue;
        // A rename whose previous name fails IsNotEmpty yields no task.
        if (oldServiceProcessName.IsNotEmpty())
        {
          var newServiceProcessName = (string) nameChange.ToValue;
          var renameServiceProcessRefactoringTask = new RenameServiceProcessRefactoringTask(modelDefinition,
            oldServiceProcessName, newServiceProcessName);
          TryAddRefactoringRequest(renameServiceProcessRefactoringTask, refactoringRequests,
            operatingContext, true);
        }
      }
    }

    #endregion
  }
}
