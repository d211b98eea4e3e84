/*
 * Compares an edited model definition with the stored model that has the same Id and, when changes
 * are found, hands them to a subclass to turn into refactoring requests. The subclass can call
 * TryAddRefactoringRequest so that only requests with targets are added.
 */
using System;
using System.Collections.ObjectModel;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Change;
using MiriRa.Common;
using MiriRa.Refactoring;

namespace Renravel.UI.Common.UserControls.Refactoring
{
	public abstract class RefactoringRequestBuilder<TModelDefinition> where TModelDefinition : IModelDefinition
	{
		public ObservableCollection<IRefactoringRequest> CreateRefactoringRequests(TModelDefinition modelDefinition,
			IOperatingContext operatingContext)
		{
			try
			{
				ObservableCollection<IRefactoringRequest> result = null;
				// If no stored model has this Id, the method returns null, not an empty
				// collection.
				var originalModelDefinition = ModelDefinitionServicesUtil.FindModelById(modelDefinition.Id);
				if (originalModelDefinition != null)
				{
					var changeContainer = ChangeDetectionService.Current.DetectChanges<IModelDefinition>(originalModelDefinition, modelDefinition);
					// Null is also returned when change detection yields nothing or no change
					// items.
					if (changeContainer != null && changeContainer.ChangeItems.IsNotEmpty())
						result = CreateRefactoringRequests(changeContainer, modelDefinition, operatingContext);
				}
				return result;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "creating refactoring requests for [{0}]", modelDefinition);
				// Rethrowing with a bare throw keeps the original stack trace after logging.
				throw;
			}
		}

		protected abstract ObservableCollection<IRefactoringRequest> CreateRefactoringRequests(ChangeContainer modelChange,
			TModelDefinition modelDefinition, IOperatingContext operatingContext);

		protected void TryAddRefactoringRequest(MiriRa.Refactoring.RefactoringTask refactoringTask,
			System.Collections.ObjectModel.ObservableCollection<IRefactoringRequest> refactoringRequests,
			IOperatingContext operatingContext, bool isRefactoringAllowed = true)
		{
			var refactoringRequest = new RefactoringRequest(refactoringTask, operatingContext) { IsRefactoringAllowed = isRefactoringAllowed };
			// A request whose task yields zero targets is dropped silently.
			if (refactoringRequest.Targets.Count > 0)
				refactoringRequests.Add(refactoringRequest);
		}
	}
}
