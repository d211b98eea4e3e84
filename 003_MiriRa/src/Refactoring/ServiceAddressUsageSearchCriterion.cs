namespace MiriRa.Refactoring 
{
	using System;

	using Renravel.Common;
	using Renravel.Common.Attribute;
	using Renravel.Common.Utility;
	using MiriRa.Process;
	using MiriRa.TypeDefinition;
	using MiriRa.WebService;

	/// <summary>
	/// A search criterion designed to find locations that use a service address definition.
	/// </summary>
	public class ServiceAddressUsageSearchCriterion : SearchCriterion
	{
		private readonly IServiceAddress iServiceAddress;
		private readonly IServiceReferenceDefinition serviceReferenceDefinition;

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceAddressUsageSearchCriterion" /> class.
		/// </summary>
		/// <param name="serviceAddressToFind">The service address to find locations of.</param>
		/// <param name="serviceReferenceToFind">The service reference definition to find locations of.</param>
		public ServiceAddressUsageSearchCriterion([NotNull] IServiceAddress serviceAddressToFind, [NotNull] IServiceReferenceDefinition serviceReferenceToFind)
		{
			Guard.NullArgument(serviceReferenceToFind, nameof(serviceReferenceToFind));
			Guard.NullArgument(serviceAddressToFind, nameof(serviceAddressToFind));
			this.serviceReferenceDefinition = serviceReferenceToFind;
			this.iServiceAddress = serviceAddressToFind;
		}

		/// <summary>
		/// Determines if the criterion is matched by the given <paramref name="serviceReferenceDefinition"/> and <paramref name="serviceAddress" />.
		/// </summary>
		/// <param name="serviceReferenceDefinition">The service reference definition.</param>
		/// <param name="serviceAddress">The service address.</param>
		/// <param name="usageLocationType">Type of the usage location.</param>
		/// <param name="usageType">Type of the usage.</param>
		/// <returns>
		///   <c>true</c> if the specified service address is a match; otherwise, <c>false</c>.
		/// </returns>
		public bool IsMatch(
			[NotNull] IServiceReferenceDefinition serviceReferenceDefinition,
			[NotNull] IServiceAddress serviceAddress, 
			UsageLocationType usageLocationType, 
			out UsageType usageType)
		{
			try
			{
				Guard.NullArgument(serviceReferenceDefinition, nameof(serviceReferenceDefinition));
				Guard.NullArgument(serviceAddress, nameof(serviceAddress));
				// Set before any match test so the out parameter is assigned on every path that
				// returns.
				usageType = UsageType.None;

				// A match needs both the address id and the reference definition id to equal the
				// ones given at construction; a matching address under another reference is not a
				// match.
				if (serviceAddress.Id == this.iServiceAddress.Id && serviceReferenceDefinition.Id == this.serviceReferenceDefinition.Id)
				{
					// Only a hit found at a service address definition location counts as the
					// definition itself; every other location is recorded as a reference.
					usageType = usageLocationType == UsageLocationType.ServiceAddressDefinition ? UsageType.Definition : UsageType.Reference;
					return true;
				}
			
				return false;
			}
			catch (Exception ex)
			{
				// The failure is logged with both inputs and then rethrown unchanged, so callers
				// still see the original exception.
				ExceptionLogger.LogException(ex, "determining if [{0}] on [{1}] is a match", serviceAddress, serviceReferenceDefinition);
				throw;
			}
		}

		/// <summary>
		/// Determines if this criterion is matched by the type definition.
		/// </summary>
		/// <param name="typeDefinition">The type definition.</param>
		/// <param name="usageType">Type of the usage.</param>
		public bool IsMatch(ITypeDefinition typeDefinition, out UsageType usageType, out IServiceAddress matchingServiceAddress)
		{
			try
			{
				Guard.NullArgument(typeDefinition, nameof(typeDefinition));
				// Both out values are reset first so a false result always leaves them as null and
				// None.
				matchingServiceAddress = null;
				usageType = UsageType.None;
				// Only the inner type definition is examined; a type definition without one can
				// never match.
				var innterTypeDefinition = typeDefinition.InnerTypeDefinition;

				if (innterTypeDefinition != null)
				{
					var webServiceTypeCriteria = innterTypeDefinition.ModelDefinition as IWebServiceProcessDefinition;

					// The reference is compared by id, but the address is compared with
					// object.Equals on the address itself, so this test depends on how the address
					// type defines equality.
					if (webServiceTypeCriteria != null
					    && webServiceTypeCriteria.ServiceReference != null
					    && object.Equals(webServiceTypeCriteria.ServiceReference.Id, this.serviceReferenceDefinition.Id)
					    && object.Equals(webServiceTypeCriteria.ServiceAddressProcessReference.ServiceAddress, this.iServiceAddress))
					{
						usageType = UsageType.Reference;
						matchingServiceAddress = webServiceTypeCriteria.ServiceAddressProcessReference.ServiceAddress;
						return true;
					}
				}

				return false;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "determining if criterion [{0}] is matched as a service address", this);
				throw;
			}
		}

		/// <summary>
		/// Converts this instance to a <see cref="System.String" />.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String" /> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			// Only the address name is printed, while the reference definition is printed whole.
			return string.Format("ServiceReferenceDefinition: {0}, AddressName: {1}", this.serviceReferenceDefinition, this.iServiceAddress.Name );
		}
	}
}
