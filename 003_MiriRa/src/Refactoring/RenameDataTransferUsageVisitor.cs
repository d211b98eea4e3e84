using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Common;

namespace MiriRa.Refactoring
{
	/// <summary>
	/// A <see cref="IUsageVisitor"/> implementation that is used to rename data transfer.
	/// </summary>
	public class RenameDataTransferUsageVisitor : IDataTransferUsageVisitor
	{
		/// <summary>
		/// Gets the new value.
		/// </summary>
		/// <value>The new value.</value>
		public string NewName { get; private set; }

		/// <summary>
		/// Gets the old value.
		/// </summary>
		/// <value>The old value.</value>
		public string OldName { get; private set; }

		/// <summary>
		/// Gets the search criterion describing the target.
		/// </summary>
		/// <value>The search criterion.</value>
		/// <remarks>
		/// This visitor can be used for multiple search criteria.
		/// </remarks>
		public DataTransferUsageSearchCriterion SearchCriterion { get; private set; }

		/// <summary>
		/// Gets the refactoring session.
		/// </summary>
		/// <value>The refactoring session.</value>
		public ModelDefinitionRefactoringSession RefactoringSession { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="RenameDataTransferUsageVisitor"/> class.
		/// </summary>
		/// <param name="newName">New name of the data transfer.</param>
		/// <param name="oldName">Old name of the data transfer.</param>
		/// <param name="searchCriterion">The search criterion.</param>
		/// <param name="refactoringSession">The refactoring session.</param>
		public RenameDataTransferUsageVisitor(
			string newName,
			string oldName,
			DataTransferUsageSearchCriterion searchCriterion,
			ModelDefinitionRefactoringSession refactoringSession)
		{
			// The new name comes first in this constructor, before the old name; both are strings,
			// so swapped arguments compile and would rename in reverse.
			NewName = newName;
			OldName = oldName;
			SearchCriterion = searchCriterion;
			RefactoringSession = refactoringSession;
		}

		/// <summary>
		/// Plain data transfer usages and expression usages are accepted but left unchanged by this
		/// visitor.
		/// </summary>
		public void Visit(DataTransferUsage dataTransferUsage)
		{}

		public void Visit(ExpressionDataTransferUsage expressionDataTransferUsage)
		{}

		public void Visit(VariableAssignmentItemUsage variableAssignmentItemUsage)
		{
			try
			{
				// Name usages are visited before value usages; each nested usage dispatches back
				// into this visitor, so only the kinds handled by a Visit overload here take
				// effect.
				foreach (var name in variableAssignmentItemUsage.NameUsages)
				{
					name.Accept(this);
				}
				foreach (var value in variableAssignmentItemUsage.ValueUsages)
				{
					value.Accept(this);
				}
			}
			catch (System.Exception exception)
			{
				// Logs which target name was being applied and rethrows, so a failure in one
				// nested usage stops the whole assignment item from being processed further.
				ExceptionLogger.LogException(exception, "renaming usages to [{0}]", NewName);
				throw;
			}
		}
	}
}
