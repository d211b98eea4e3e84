using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Renravel.Common.Identifiers;

namespace MiriRa.WebService
{
	/// <summary>
	/// Interface for a collection of security definitions.
	/// </summary>
	/// <typeparam name="TSecurityDefinition">The specific <see cref="ISecurityDefinition"/>definition.</typeparam>
	public interface ISecurityDefinitionCollection<TSecurityDefinition> : IEnumerable<TSecurityDefinition>, INotifyCollectionChanged
		where TSecurityDefinition : ISecurityDefinition
	{
		/// <summary>
		/// Adds the specified security definition.
		/// </summary>
		/// <param name="securityDefinition">The <see cref="ISecurityDefinition"/> to add.</param>
		void Add(TSecurityDefinition securityDefinition);

		/// <summary>
		/// Adds the specified security definitions.
		/// </summary>
		/// <param name="securityDefinitions">Collection of <see cref="ISecurityDefinition"/> to add.</param>
		void AddRange(IEnumerable<TSecurityDefinition> securityDefinitions);

		/// <summary>
		/// Removes the specified security definition.
		/// </summary>
		/// <param name="securityDefinition">The security definition to remove.</param>
		void Remove(TSecurityDefinition securityDefinition);

		/// <summary>
		/// Removes all of the security definition in the collection.
		/// </summary>
		void RemoveAll();

		/// <summary>
		/// Determines if the specified match is in the collection.
		/// </summary>
		/// <param name="match"><see cref="Predicate{T}"/> for matching specific security definition.</param>
		/// <returns>True if match is found; otherwise, false.</returns>
		bool Exists(Predicate<TSecurityDefinition> match);
	}

	/// <summary>
	/// Interface for an service address collection .
	/// </summary>
	public interface IServiceAddressCollection : IEnumerable<IServiceAddress>, INotifyCollectionChanged
	{
		/// <summary>
		/// Adds the specified service address.
		/// </summary>
		/// <param name="serviceAddress">The <see cref="IServiceAddress"/> to add.</param>
		void Add(IServiceAddress serviceAddress);

		/// <summary>
		/// Adds the specified service addresses.
		/// </summary>
		/// <param name="serviceAddresses">Collection of <see cref="IServiceAddress"/> to add.</param>
		void AddRange(IEnumerable<IServiceAddress> serviceAddresses);

		/// <summary>
		/// Removes the specified service address.
		/// </summary>
		/// <param name="serviceAddress">The service address to remove.</param>
		void Remove(IServiceAddress serviceAddress);

		/// <summary>
		/// Removes all of the service address in the collection.
		/// </summary>
		void RemoveAll();

		/// <summary>
		/// Determines if the specified match is in the collection.
		/// </summary>
		/// <param name="match"><see cref="Predicate{T}"/> for matching specific service address.</param>
		/// <returns>True if match is found; otherwise, false.</returns>
		bool Exists(Predicate<IServiceAddress> match);
	}

	/// <summary>
	/// Define the functionality for Service Address Process Reference.
	/// </summary>
	public interface IServiceAddressProcessReference : INotifyPropertyChanged, IEquatable<IServiceAddressProcessReference>
	{
		/// <summary>
		/// Gets or sets the identifier of the service address.
		/// </summary>
		Identifier ServiceAddressId { get; set; }

		/// <summary>
		/// Gets or sets the actual service address for this process.
		/// </summary>
		IServiceAddress ServiceAddress { get; set; }

		/// <summary>
		/// Gets or sets the owner of this process.
		/// </summary>
		IWebServiceProcessDefinition Owner { get; set; }

		/// <summary>
		/// Copies this process for transfer to another Soap service process.
		/// </summary>
		/// <param name="newOwner">The web service process that will own the copied reference.</param>
		/// <returns>
		/// A cloned Soap service address reference. A process that is a copy of this process
		/// and is owned by <paramref name="newOwner"/>.
		/// </returns>
		IServiceAddressProcessReference CopyTo(IWebServiceProcessDefinition newOwner);
	}
}
