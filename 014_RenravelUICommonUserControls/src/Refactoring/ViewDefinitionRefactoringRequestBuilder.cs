/*
 * Converts a view's change set into refactoring requests: first a rename of the view itself, then
 * the per-node rename, move and delete requests built by the shared container base. All of them
 * are gathered into one observable collection that is returned.
 */
using System;
using System.Collections.ObjectModel;
using MiriRa.Change;
using MiriRa.Common;
using MiriRa.Refactoring;
using MiriRa.View;

namespace Renravel.UI.Common.UserControls.Refactoring
{
  public class ViewDefinitionRefactoringRequestBuilder :
    ViewElementContainerRefactoringRequestBuilder<IViewDefinition,
      IViewDefinitionService>
  {
    #region Properties

    /// <summary>
    /// Supplies the base class with the current view definition service, which
    /// AddNodeChangeRefactoringRequests uses to look the view up by the change's id.
    /// </summary>
    protected override IViewDefinitionService ModelDefinitionService
    {
      get { return ViewDefinitionService.Current; }
    }

    #endregion

    #region Methods

    protected override ObservableCollection<IRefactoringRequest> CreateRefactoringRequests(ChangeContainer modelChange,
      IViewDefinition modelDefinition, MiriRa.BoundedContext.IOperatingContext operatingContext)
    {
      // Throws InvalidCastException if the container is not a ViewChange.
      var viewChange = (ViewChange) modelChange;
      var refactoringRequests = new ObservableCollection<IRefactoringRequest>();

      CreateViewRenameRefactoringRequests(viewChange, modelDefinition, operatingContext, refactoringRequests);

      AddNodeChangeRefactoringRequests(viewChange, refactoringRequests, operatingContext);

      return refactoringRequests;
    }

    private void CreateViewRenameRefactoringRequests(ViewChange viewChange, IViewDefinition modelDefinition,
      MiriRa.BoundedContext.IOperatingContext operatingContext, ObservableCollection<IRefactoringRequest> refactoringRequests)
    {
      ModelAttributeChange nameChange =
        viewChange.GetModelAttributeChange(ModelAttributeChangeIdType.Name);
      if (nameChange != null)
      {
        var oldViewName = (string) nameChange.FromValue;
        // No rename task is made when the previous view name fails IsNotEmpty.
        if (oldViewName.IsNotEmpty())
        {
          var newViewName = (string) nameChange.ToValue;
          var renameViewRefactoringTask = new RenameViewRefactoringTask(modelDefinition,
            oldViewName, newViewName);
          TryAddRefactoringRequest(renameViewRefactoringTask, refactoringRequests, operatingContext,
            true);
        }
      }
    }

    #endregion
  }
}
