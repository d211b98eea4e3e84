using System;
using System.Collections.Generic;

using Renravel.Dal.Interface.DataCarrier;
using MiriRa.Common;

namespace MiriRa.Project
{
	/// <summary>
	/// Defines the contract for the service responsible for logging the synchronization for the project, libraries or components.
	/// </summary>
	public interface ISynchronizationLoggingService
	{
		#region Public Methods

		/// <summary>
		/// Logs that the specified persistable components were synchronized.
		/// </summary>
		/// <param name="editedComponents">The persistable component that was synchronized.</param>
		/// <param name="lastSyncTimeStamp">The last sync time stamp.</param>
		/// <param name="nonModelFilesAffected">A value indicating whether files that do not represent a component where affected.</param>
		SynchronizedFileCollection LogSynchronization(IEnumerable<EditedComponent> editedComponents, DateTime lastSyncTimeStamp, bool nonModelFilesAffected);

		/// <summary>
		/// Loads the synchronized files.
		/// </summary>
		/// <returns>A <see cref="SynchronizedFileCollection" /> representing the files that have been synchronized.</returns>
		SynchronizedFileCollection LoadSynchronizedFiles();

		#endregion Public Methods
	}
}
