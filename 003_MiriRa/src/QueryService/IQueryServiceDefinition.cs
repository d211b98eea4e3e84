using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using MiriRa.Entity;

namespace MiriRa.QueryService
{
	/// <summary>
	/// Defines the contract for a query service definition.
	/// </summary>
	[ModelTypeAssociation(ModelType.QueryService)]
	public interface IQueryServiceDefinition : IPropertiesProviderModelDefinition
	{
		#region Public Properties

		/// <summary>
		/// Gets or sets the query.
		/// </summary>
		/// <value>The query.</value>
		string Query { get; set; }

		#endregion Public Properties
	}
}
