using Renravel.Common.Identifiers;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace MiriRa.WebService
{
	/// <summary>
	/// Defines the functionality for a collection of REST security parameters.
	/// </summary>
	public interface IRestSecurityParameterCollection : IEnumerable<IRestSecurityParameter>, INotifyCollectionChanged
	{
		#region Member Methods

		/// <summary>
		/// Adds a REST security parameter.
		/// </summary>
		/// <param name="restSecurityParameter">The REST security parameter to add.</param>
		void Add(IRestSecurityParameter restSecurityParameter);

		/// <summary>
		/// Adds a REST security parameter.
		/// </summary>
		/// <param name="securityDefinitionId">The identifier of the security definition.</param>
		void Add(Identifier securityDefinitionId);

		/// <summary>
		/// Removes a REST security parameter.
		/// </summary>
		/// <param name="restSecurityParameter">The REST security parameter to remove.</param>
		void Remove(IRestSecurityParameter restSecurityParameter);

		/// <summary>
		/// Removes all REST security parameters.
		/// </summary>
		void RemoveAll();

		/// <summary>
		/// Determines if a REST security parameter exists in the collection.
		/// </summary>
		/// <param name="identifier">The security definition identifier.</param>
		/// <returns>
		/// True if a security parameter exists for the provided identifier; otherwise, false.
		/// </returns>
		bool Exists(Identifier identifier);
		#endregion
	}
}
