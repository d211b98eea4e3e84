namespace VelroLor.Core.Event
{
	/// <summary>
	/// This class is used within the EventInformation class.  Any time a row is inserted,
	/// deleted, or updated this class is used to propogate that information up to the calling
	/// service.  This class doesn't correspond to an IntersectionTable, simply to record the OID
	/// of entities created / modified by an event
	/// </summary>
	public class ImpactedTable
	{
		/// <summary>
		/// Operation is free text; the parameter docs for AddImpactedTable name Insert, Update and
		/// Delete, but no value is checked.
		/// </summary>
		private string _entityName;
		private string _tableName;
		private string _operation;

		#region Properties
		public string EntityName { get { return _entityName; } set { _entityName = value; } }
		public string TableName { get { return _tableName; } set { _tableName = value; } }
		public string Operation { get { return _operation; } set { _operation = value; } }
		#endregion Properties
	}
}
