using Renravel.Common.Identifiers;

namespace MiriRa.Change
{
	/// <summary>
	/// A change of a query service.
	/// </summary>
	public class QueryServiceChange : PropertiesProviderModelChange
	{
		#region Constructors

		/// <summary>
		/// Adds no members of its own; property changes come from the base class.
		/// </summary>
		public QueryServiceChange(Identifier modelId, ChangeType changeType)
			: base(modelId, changeType)
		{
		}

		#endregion Constructors
	}
}
