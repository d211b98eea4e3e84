using System;
using Renravel.Common;
using Renravel.Common.Attribute;
using MiriRa.Common;

namespace MiriRa.WebService
{
	/// <summary>
	/// Interface for a service address.
	/// </summary>
	[ModelTypeAssociation(ModelType.ServiceAddress)]
	public interface IServiceAddress : IModelDefinitionResource
	{
		/// <summary>
		/// Gets or sets the url address of the service address.
		/// </summary>
		string Address { get; set; }

		/// <summary>
		/// Sets the actual content of the service address.
		/// </summary>
		/// <exception cref="ArgumentException">Thrown when any other error occurs.</exception>
		/// <param name="address">The address.</param>
		void SetContent(string address);

		/// <summary>
		/// Attempts to sets the content of the service address.
		/// </summary>
		/// <param name="address">The address.</param>
		/// <returns>True if setting the content was successful; otherwise, false.</returns>
		bool TryRefreshContent(string address);
	}
}
