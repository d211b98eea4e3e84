/*
 * One row linking two integer-keyed columns of a named table, plus the operation performed;
 * EventInformation writes each field as an XML attribute and reads it back.
 */
namespace VelroLor.Core.Event
{
	/// <summary>
	/// A single entry that will be written into Event.IntersectionTable
	/// </summary>
	public class IntersectionTableEntry
	{
		private string _tableName;
		private string _leftColumnName;
		/// <summary>
		/// Integer values are written with ToString and read back via Convert.ToInt32, so a missing
		/// attribute restores as 0.
		/// </summary>
		private int _leftColumnValue;
		private string _rightColumnName;
		private int _rightColumnValue;
		/// <summary>
		/// Stored as free text with no validation here.
		/// </summary>
		private string _operation;


		#region Constructors
		public IntersectionTableEntry()
		{
		}
		#endregion Constructors

		#region Properties
		public string TableName
		{
			get
			{
				return _tableName;
			}
			set
			{
				_tableName = value;
			}
		}
		public string LeftColumnName
		{
			get
			{
				return _leftColumnName;
			}
			set
			{
				_leftColumnName = value;
			}
		}
		public int LeftColumnValue
		{
			get
			{
				return _leftColumnValue;
			}
			set
			{
				_leftColumnValue = value;
			}
		}
		public string RightColumnName
		{
			get
			{
				return _rightColumnName;
			}
			set
			{
				_rightColumnName = value;
			}
		}
		public int RightColumnValue
		{
			get
			{
				return _rightColumnValue;
			}
			set
			{
				_rightColumnValue = value;
			}
		}
		public string Operation
		{
			get
			{
				return _operation;
			}
			set
			{
				_operation = value;
			}
		}
		#endregion Properties
	}
}
