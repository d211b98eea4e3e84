using System.Collections.Generic;

using Renravel.Common;
using Renravel.Dal.Interface;
using MiriRa.Common;

namespace MiriRa.Refactoring
{
	/// <summary>
	/// Defines the contract for a refactoring service.
	/// </summary>
	public interface IRefactoringService
	{
		#region Public Methods

		/// <summary>
		/// Retrieves the <see cref="VersionControlStatus"/> for each <see cref="IFoundUsage"/>.
		/// </summary>
		/// <param name="usages">The usages for which to retrieve the version control statuses.</param>
		/// <returns>A mapping containing each <see cref="VersionControlStatus"/> against the affected <see cref="IModelDefinition"/>.</returns>
		Dictionary<IModelDefinition, VersionControlStatus> RetrieveVersionControlStatuses(IEnumerable<IFoundUsage> usages); 

		/// <summary>
		/// Retrieves the <see cref="VersionControlStatus"/> for a list of <see cref="IRefactoringTargetUsage"/>.
		/// </summary>
		/// <param name="refactoringTargets">List of refactoring targets for which to retrieve the <see cref="VersionControlStatusInfo" />.</param>
		/// <returns>A dictionary containing the <see cref="VersionControlStatusInfo" /> per target.</returns>
		Dictionary<IEditableComponent, VersionControlStatusInfo> RetrieveVersionControlStatuses(IEnumerable<IRefactoringTargetUsage> refactoringTargets);

		#endregion Public Methods
	}
}
