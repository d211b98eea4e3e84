using System.Collections.Generic;

using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Common;

namespace MiriRa.QueryService
{
	/// <summary>
	/// Defines the contract for a query service definition service.
	/// </summary>
	public interface IQueryServiceDefinitionService : IPropertiesProviderModelDefinitionServiceBase<IQueryServiceDefinition>
	{
		#region Public Methods

		/// <summary>
		/// Creates a query service definition standing in for a missing model.
		/// </summary>
		/// <param name="missingModelId">The missing model's identifier.</param>
		/// <param name="libraryDco">The library that originally contained the missing model.</param>
		/// <returns>A <see cref="IQueryServiceDefinition"/> for the missing model.</returns>
		IQueryServiceDefinition CreateMissingQueryService(Identifier missingModelId, LibraryDco libraryDco);

		/// <summary>
		/// Retrieves all property names used in the query.
		/// </summary>
		/// <param name="query">The query to evaluate.</param>
		/// <returns>A collection containing all property names used in the query.</returns>
		IEnumerable<string> DetermineQueryResultPropertyNames(string query);

		#endregion Public Methods
	}
}
