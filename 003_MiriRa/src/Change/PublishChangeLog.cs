using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Identifiers;

namespace MiriRa.Change
{
	/// <summary>
	/// Log of the published entities and the model change sets they were published with.
	/// </summary>
	public class PublishChangeLog : IdentifierProvider
	{
		#region Properties

		/// <summary>
		/// Gets or sets the published entities, keyed by entity id with the model change set id as value.
		/// </summary>
		public Dictionary<Identifier, Identifier> PublishedEntities { get; set; }

		/// <summary>
		/// Gets or sets the path where the log is persisted.
		/// </summary>
		public string PersistencePath { get; set; }

		#endregion Properties

		#region Constructors

		/// <summary>
		/// The log starts empty; PublishedEntities is settable, so it can later be replaced or set
		/// to null.
		/// </summary>
		public PublishChangeLog(Identifier changeLogId, string persistencePath)
			: base(changeLogId)
		{
			PersistencePath = persistencePath;
			PublishedEntities = new Dictionary<Identifier, Identifier>();
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Checks whether the given model change set has been published.
		/// </summary>
		public bool IsModelChangeSetPublished(Identifier modelChangeSetId)
		{
			try
			{
				// Covers a null or empty dictionary after PublishedEntities was replaced through
				// its setter, so the check answers false instead of throwing.
				if (PublishedEntities.IsNullOrEmpty())
				{
					return false;
				}
				// ContainsValue scans every entry, so this costs time proportional to the log
				// size; one change set id can be the value for many entities.
				if (!PublishedEntities.ContainsValue(modelChangeSetId))
				{
					return false;
				}
				return true;
			}
			catch (Exception o)
			{
				ExceptionLogger.LogException(o, "checking if the the model change set [{0}] has been published", modelChangeSetId);
				throw;
			}
		}

		/// <summary>
		/// Checks whether the given entity has been published.
		/// </summary>
		public bool IsEntityPublished(Identifier entityId)
		{
			try
			{
				if (PublishedEntities.IsNullOrEmpty())
				{
					return false;
				}
				// Lookup depends on the Identifier type's equality and hash code, since entities
				// are keyed by it.
				if (!PublishedEntities.ContainsKey(entityId))
				{
					return false;
				}
				return true;
			}
			catch (Exception o)
			{
				ExceptionLogger.LogException(o, "checking if the the entity [{0}] has been published", entityId);
				throw;
			}
		}

		/// <summary>
		/// Clears the log.
		/// </summary>
		public void ClearLog()
		{
			try
			{
				// Throws if PublishedEntities has been set to null, unlike the two checks above;
				// PersistencePath is left as is.
				PublishedEntities.Clear();
			}
			catch (Exception o)
			{
				ExceptionLogger.LogException(o, "clearing the publish change log");
				throw;
			}
		}

		#endregion Methods
	}
}
