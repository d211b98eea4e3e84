using System.Collections.Generic;

using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Common;

namespace MiriRa.Project
{
	/// <summary>
	/// Defines the contract for a service that manages batch changes.
	/// </summary>
	public interface IBatchChangeManagementService
	{
		#region Public Properties

		/// <summary>
		/// Gets batch changes.
		/// </summary>
		IEnumerable<BatchChangeDco> BatchChanges { get; }

		/// <summary>
		/// Gets the current batch.
		/// </summary>
		BatchChangeDco CurrentBatch { get; }

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Adds a change to the current batch.
		/// </summary>
		/// <param name="filePath">The path for the file of which change to record.</param>
		/// <param name="changeType">The change type.</param>
		void AddChange(string filePath, BatchFileChangeType changeType);

		/// <summary>
		/// Adds a change to a surrogate batch.
		/// </summary>
		/// <param name="batchChangeId">The identifier for the surrogate batch.</param>
		/// <param name="filePath">The path for the file of which change to record.</param>
		/// <param name="changeType">The change type.</param>
		/// <param name="saveBatch">A value indicating whether the surrogate batch is to be persisted.</param>
		void AddChange(Identifier batchChangeId, string filePath, BatchFileChangeType changeType, bool saveBatch);

		/// <summary>
		/// Adds a change to a surrogate batch.
		/// </summary>
		/// <param name="batchChangeId">The identifier for the surrogate batch.</param>
		/// <param name="filePath">The path for the file of which change to record.</param>
		/// <param name="changeType">The change type.</param>
		void AddChange(Identifier batchChangeId, string filePath, BatchFileChangeType changeType);

		/// <summary>
		/// Closes the current batch.
		/// </summary>
		void Close();

		/// <summary>
		/// Discards the current batch.
		/// </summary>
		void Discard();

		/// <summary>
		/// Returns the pending file changes of all merged batches.
		/// </summary>
		/// <returns>The pending file changes of all merged batches.</returns>
		IEnumerable<BatchChangeDco> GetMergedBatches();

		/// <summary>
		/// Opens a project-level batch.
		/// </summary>
		/// <param name="projectDefinition">The target project.</param>
		void OpenProjectBatch(IProjectDefinition projectDefinition);

		/// <summary>
		/// Opens a library-level batch.
		/// </summary>
		/// <param name="libraryDco">The target library.</param>
		/// <param name="projectId">The target project.</param>
		void OpenLibraryBatch(LibraryDco libraryDco, Identifier projectId);

		/// <summary>
		/// Opens a library-level dependencies batch.
		/// </summary>
		/// <param name="libraryDco">The target library.</param>
		/// <param name="projectId">The target project.</param>
		void OpenLibraryDependenciesBatch(LibraryDco libraryDco, Identifier projectId);

		/// <summary>
		/// Opens a batch for adding a new process owner.
		/// </summary>
		/// <param name="ownerModel">The model definition of the process owner.</param>
		/// <param name="projectId">The project identifier.</param>
		/// <remarks>
		/// This batch can be used for managing the move of a process owner as well.
		/// </remarks>
		void OpenNewProcessOwnerBatch(IModelDefinition ownerModel, Identifier projectId);

		/// <summary>
		/// Opens a refactoring batch.
		/// </summary>
		/// <param name="ownerModel">The model definition of the changed element if available.</param>
		/// <param name="projectId">The project identifier.</param>
		/// <remarks>
		/// This batch can be used for refactoring.
		/// </remarks>
		void OpenRefactoringBatch(IModelDefinition ownerModel, Identifier projectId);

		#endregion Public Methods
	}
}
