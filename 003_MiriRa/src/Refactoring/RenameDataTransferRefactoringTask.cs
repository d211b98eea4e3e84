using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.View;

namespace MiriRa.Refactoring
{
	/// <summary>
	/// Refactoring task that can be used to rename a data transfer.
	/// All data transfer usages should be discovered and renamed. 
	/// </summary>
	public class RenameDataTransferRefactoringTask : RefactoringTask
	{
		/// <summary>
		/// Gets the display name of the refactoring in a human readable format.
		/// </summary>
		/// <value>The display name.</value>
		public override string DisplayName
		{
			get
			{
				return string.Format("Rename {0}", DataTransferTypeDescription);
			}
		}

		/// <summary>
		/// Gets a more extended description of what is refactored exactly.
		/// </summary>
		/// <value>The description.</value>
		public override string Description
		{
			get
			{
				return string.Format("Rename {0} from {1} to {2}", DataTransferTypeDescription, OldDataTransferName, NewDataTransferName);
			}
		}

		/// <summary>
		/// Gets the old data transfer name.
		/// </summary>
		/// <value>The old data transfer name.</value>
		public string OldDataTransferName { get; private set; }

		/// <summary>
		/// Gets the new data transfer name.
		/// </summary>
		/// <value>The new data transfer name.</value>
		public string NewDataTransferName { get; private set; }

		/// <summary>
		/// Gets the data transfer definition that will be renamed.
		/// </summary>
		/// <value>The data transfer definition.</value>
		public IDataTransferDefinition DataTransferDefinition { get; private set; }

		/// <summary>
		/// Caches the friendly name of the definition's model type, so the enum lookup runs at most
		/// once per task instance; a null lookup result is not cached and would be retried on each
		/// access.
		/// </summary>
		private string dataTransferTypeDescription;
		protected string DataTransferTypeDescription
		{
			get
			{
				// Reads DataTransferDefinition.ModelType, so DisplayName and Description both need
				// a non-null definition; the constructor does not check for one.
				return dataTransferTypeDescription ??
					(dataTransferTypeDescription = EnumFriendlyNameRetriever.RetrieveFriendlyName(DataTransferDefinition.ModelType));
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RenameDataTransferRefactoringTask"/> class.
		/// </summary>
		/// <param name="dataTransferDefinition">The data transfer definition.</param>
		/// <param name="oldDataTransferName">Old name of the data transfer.</param>
		/// <param name="newDataTransferName">New name of the data transfer.</param>
		public RenameDataTransferRefactoringTask(IDataTransferDefinition dataTransferDefinition, string oldDataTransferName, string newDataTransferName)
		{
			// No argument checks are done here, unlike the element pack task; null or empty names
			// are stored as given and only surface when the description is built or the visitor
			// runs.
			DataTransferDefinition = dataTransferDefinition;
			OldDataTransferName = oldDataTransferName;
			NewDataTransferName = newDataTransferName;
		}

		/// <summary>
		/// Finds the refactoring targets for the refactoring task, that is, the usages as findable
		/// by the <see cref="UsageFinderService"/>.
		/// </summary>
		/// <param name="openModelDefinitions">The currently loaded model definitions.</param>
		/// <param name="operatingContext">The currently applicable operating context.</param>
		/// <param name="refactoringSession">The refactoring session.</param>
		/// <returns>A list of refactoring targets.</returns>
		public override IList<IRefactoringTargetUsage> FindTargets(
			IList<IModelDefinition> openModelDefinitions,
			IOperatingContext operatingContext,
			ModelDefinitionRefactoringSession refactoringSession)
		{
			try
			{
				// The criterion is built from the definition and the operating context, so usages
				// are matched against the definition object and not against OldDataTransferName.
				var foundUsages = UsageFinderService.Current.FindDataTransferUsages(
					new DataTransferUsageSearchCriterion(DataTransferDefinition, operatingContext),
					openModelDefinitions,
					operatingContext,
					refactoringSession);

				// Every found usage is wrapped in a DefaultRefactoringTargetUsage; an empty search
				// result gives an empty target list, and PerformRefactoring then has nothing to
				// visit.
				return CreateRefactoringTargets(foundUsages, foundUsage => new DefaultRefactoringTargetUsage(foundUsage));
			}
			catch (Exception exception)
			{
				// The exception is logged with the definition as context and then rethrown with
				// its original stack, so callers still see the failure.
				ExceptionLogger.LogException(exception, "finding refactoring targets for removing the data transfer [{0}]", DataTransferDefinition);
				throw;
			}
		}

		/// <summary>
		/// Performs the actual refactoring. In this case, all usages will be renamed.
		/// </summary>
		/// <param name="openModelDefinitions">The open model definitions.</param>
		/// <param name="operatingContext">The currently applicable operating context.</param>
		/// <param name="availableTargets">The available targets.</param>
		/// <param name="refactoringSession">The refactoring session.</param>
		protected override void PerformRefactoring(
			IList<IModelDefinition> openModelDefinitions,
			IOperatingContext operatingContext,
			List<IRefactoringTargetUsage> availableTargets,
			ModelDefinitionRefactoringSession refactoringSession)
		{
			// A fresh criterion equal to the one used in FindTargets is built here, so the visitor
			// matches against the same definition and context that produced the targets.
			var searchCriterion = new DataTransferUsageSearchCriterion(DataTransferDefinition, operatingContext);
			var visitor =
				new RenameDataTransferUsageVisitor(NewDataTransferName, OldDataTransferName, searchCriterion, refactoringSession);

			// Only actionable targets are visited; the other found usages stay in the list for
			// display but are left unchanged.
			foreach (var refactoringTargetUsage in availableTargets.Where(usage => usage.IsActionable()))
				refactoringTargetUsage.Usage.Accept(visitor);
		}
	}
}
