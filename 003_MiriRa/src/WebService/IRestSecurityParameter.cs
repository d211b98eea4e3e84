using Renravel.Common.Identifiers;
using System;
using System.ComponentModel;

namespace MiriRa.WebService
{
	/// <summary>
	/// Defines the functionality for REST security parameter models.
	/// </summary>
	public interface IRestSecurityParameter : IEquatable<IRestSecurityParameter>, INotifyPropertyChanged
	{
		#region Public Properties

		/// <summary>
		/// Gets the identifier of the security definition.
		/// </summary>
		Identifier SecurityDefinitionId { get; }

		/// <summary>
		/// Gets the REST security definition.
		/// </summary>
		/// <remarks>
		/// This property will only return a REST security definition when the REST
		/// security parameter owner has been set and that owner is a REST service
		/// process definition.
		/// </remarks>
		IRestSecurityDefinition RestSecurityDefinition { get; }

		/// <summary>
		/// Gets the RESTful service process definition that is the owner of this
		/// parameter.
		/// </summary>
		IRestServiceProcessDefinition Owner { get; set; }

		#endregion
		#region Public Member Methods

		/// <summary>
		/// Copies this parameter for transfer to another REST service process.
		/// </summary>
		/// <param name="newOwner">The REST service process that will own the copied REST
		/// security parameter.</param>
		/// <returns>
		/// A REST security parameter that is a copy of this REST security parameter and is
		/// owned by <paramref name="newOwner"/>.
		/// </returns>
		RestSecurityParameter CopyTo(IRestServiceProcessDefinition newOwner);

		#endregion
	}
}
