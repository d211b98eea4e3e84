/*
 * Shared base for the builders of views and element packs, turning node-level changes inside a
 * container's change set into refactoring requests. Subclasses supply the definition service, and
 * the container is looked up through it by the change's id. Every updated node may then yield a
 * rename and a move request, and every deleted node still present yields a delete request. All
 * updates are handled before any delete.
 */
using System.Collections.ObjectModel;
using System.Linq;
using MiriRa.BoundedContext;
using MiriRa.Change;
using MiriRa.Common;
using MiriRa.Refactoring;
using MiriRa.View;

namespace Renravel.UI.Common.UserControls.Refactoring
{
  public abstract class ViewElementContainerRefactoringRequestBuilder<
    TViewElementContainerDefinition, TModelDefinitionService> :
    RefactoringRequestBuilder<TViewElementContainerDefinition>
    where TViewElementContainerDefinition : class, IViewElementContainerDefinition
    where TModelDefinitionService : IModelDefinitionService
  {
    #region Properties

    /// <summary>
    /// Each subclass returns its own service's current instance; it is read once per
    /// AddNodeChangeRefactoringRequests call.
    /// </summary>
    protected abstract TModelDefinitionService ModelDefinitionService { get; }

    #endregion

    #region Methods

    protected void AddNodeChangeRefactoringRequests(ViewElementContainerChange viewElementContainerChange,
      ObservableCollection<IRefactoringRequest> refactoringRequests, IOperatingContext operatingContext)
    {
      // The as cast gives null when the lookup returns nothing or a different definition type, and
      // then no node requests are added at all.
      var viewElementContainerDefinition =
        ModelDefinitionService.FindById(viewElementContainerChange.Id) as TViewElementContainerDefinition;
      if (viewElementContainerDefinition != null)
      {
        foreach (ViewElementNodeChange viewElementNodeChange in
          viewElementContainerChange.ChangeItems.OfType<ViewElementNodeChange>()
            .Where(change => change.ChangeType == ChangeType.Update))
        {
          // Updated nodes must still exist in the container; First throws
          // InvalidOperationException when no diagram node has the change's id.
          ViewDiagramNode viewDiagramNode = viewElementContainerDefinition.RetrieveAllDiagramNodes()
            .First(node => node.Id == viewElementNodeChange.Id);

          {
            ViewElementNodeAttributeChange nameChange =
              viewElementNodeChange.GetAttributeChange(ViewElementNodeAttributeChangeIdType.Name);
            if (nameChange != null && nameChange.FromValue != nameChange.ToValue)
            {
              var oldViewElementNodeName = (string) nameChange.FromValue;
              var newViewElementNodeName = (string) nameChange.ToValue;
              var renameViewElementContainerNodeRefactoringTask = new RenameViewElementContainerNodeRefactoringTask(
                oldViewElementNodeName,
                newViewElementNodeName, viewDiagramNode);
              TryAddRefactoringRequest(renameViewElementContainerNodeRefactoringTask, refactoringRequests,
                operatingContext, true);
            }
          }

          {
            // Checked independently of the name block, so a node that was renamed and whose
            // rectangle also changed gets two requests, rename then move.
            ViewElementNodeAttributeChange rectangleChange =
              viewElementNodeChange.GetAttributeChange(ViewElementNodeAttributeChangeIdType.Rectangle);
            if (rectangleChange != null && rectangleChange.FromValue != rectangleChange.ToValue)
            {
              var moveViewElementContainerNodeRefactoringTask =
                new MoveViewElementContainerNodeRefactoringTask(viewDiagramNode);
              TryAddRefactoringRequest(moveViewElementContainerNodeRefactoringTask, refactoringRequests,
                operatingContext, true);
            }
          }
        }

        foreach (ViewElementNodeChange viewElementNodeChange in
          viewElementContainerChange.ChangeItems.OfType<ViewElementNodeChange>()
            .Where(change => change.ChangeType == ChangeType.Delete))
        {
          // Deleted nodes use FirstOrDefault and are skipped when the container no longer lists
          // them, unlike the update loop.
          ViewDiagramNode viewDiagramNode = viewElementContainerDefinition.RetrieveAllDiagramNodes()
            .FirstOrDefault(node => node.Id == viewElementNodeChange.Id);
          if (viewDiagramNode != null)
          {
            var deleteViewElementContainerNodeRefactoringTask =
              new DeleteViewElementContainerNodeRefactoringTask(viewDiagramNode);
            TryAddRefactoringRequest(deleteViewElementContainerNodeRefactoringTask, refactoringRequests,
              operatingContext, true);
          }
        }
      }
    }

    #endregion
  }
}
