/*
 * Converts an element pack's change set into refactoring requests. A rename of the pack comes
 * first, when it is recorded with a non-empty previous name, followed by the node rename, move and
 * delete requests from the shared container base, all in one returned collection.
 */
using System;
using System.Collections.ObjectModel;
using MiriRa.Change;
using MiriRa.Common;
using MiriRa.Refactoring;
using MiriRa.View;

namespace Renravel.UI.Common.UserControls.Refactoring
{
  public class ViewElementPackDefinitionRefactoringRequestBuilder :
    ViewElementContainerRefactoringRequestBuilder<IViewElementPackDefinition,
      IViewElementPackDefinitionService>
  {
    #region Properties

    /// <summary>
    /// Gives the base the current element pack definition service for finding the pack by the
    /// change's id.
    /// </summary>
    protected override IViewElementPackDefinitionService ModelDefinitionService
    {
      get { return ViewElementPackDefinitionService.Current; }
    }

    #endregion

    #region Methods

    protected override ObservableCollection<IRefactoringRequest> CreateRefactoringRequests(ChangeContainer modelChange,
      IViewElementPackDefinition modelDefinition, MiriRa.BoundedContext.IOperatingContext operatingContext)
    {
      // Throws InvalidCastException when the container is not an ElementPackChange.
      var elementPackChange = (ElementPackChange) modelChange;
      var refactoringRequests = new ObservableCollection<IRefactoringRequest>();


      CreateElementPackRenameRefactoringRequests(elementPackChange, modelDefinition, operatingContext,
        refactoringRequests);

      AddNodeChangeRefactoringRequests(elementPackChange, refactoringRequests, operatingContext);

      return refactoringRequests;
    }

    /// <summary>
    /// Adds at most one rename task, taken from the model-level Name attribute change, with the
    /// previous name from its from-value and the new one from its to-value.
    /// </summary>
    private void CreateElementPackRenameRefactoringRequests(ElementPackChange elementPackChange,
      IViewElementPackDefinition modelDefinition,
      MiriRa.BoundedContext.IOperatingContext operatingContext, ObservableCollection<IRefactoringRequest> refactoringRequests)
    {
      ModelAttributeChange nameChange =
        elementPackChange.GetModelAttributeChange(ModelAttributeChangeIdType.Name);
      if (nameChange != null)
      {
        var oldElementPackName = (string) nameChange.FromValue;
        if (oldElementPackName.IsNotEmpty())
        {
          var newElementPackName = (string) nameChange.ToValue;
          var renameElementPackRefactoringTask = new RenameElementPackRefactoringTask(modelDefinition,
            oldElementPackName, newElementPackName);
          TryAddRefactoringRequest(renameElementPackRefactoringTask, refactoringRequests, operatingContext,
            true);
        }
      }
    }

    #endregion
  }
}
