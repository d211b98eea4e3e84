using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Common;
using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using MiriRa.BoundedContext;
using System.Runtime.CompilerServices;

namespace MiriRa.WebService
{
    /// <summary>
    /// Defines the CRUD service for service references.
    /// </summary>
    public abstract class ServiceReferenceDefinitionService<TModelDefinition>
        : ModelDefinitionServiceBase<TModelDefinition>,
          IServiceReferenceDefinitionService<TModelDefinition>
        where TModelDefinition : class, IServiceReferenceDefinition
    {
        #region Methods

        /// <summary>
        /// Determines whether a service address name is duplicated
        /// when compared to the specified collection.
        /// </summary>
        /// <param name="serviceAddressCollection">The service address collection.</param>
        /// <param name="name">The name.</param>
        /// <param name="id">The model definition identifier.</param>
        /// <returns>
        ///   <c>true</c> if it is a duplicate; otherwise, <c>false</c>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsDuplicateServiceAddressName(
            ServiceAddressCollection serviceAddressCollection,
            string name,
            Identifier id)
        {
            try
            {
                // Names are compared with the string == operator, so the match is ordinal and
                // case-sensitive. Skipping the address whose Id equals id lets an address keep its
                // own name without counting as a duplicate. An empty collection gives false.
                return serviceAddressCollection.Exists(serviceAddress => serviceAddress.Name == name &&
                                                            serviceAddress.Id != id);
            }
            catch (Exception exception)
            {
                // The failure is logged here, then rethrown with "throw;" so the caller still sees
                // the original exception and stack trace.
                ExceptionLogger.LogException(
                    exception,
                    "determining if service address name is unique.");
                throw;
            }
        }

        /// <summary>
        /// Determines whether a service address name is duplicated
        /// when compared to the specified collection.
        /// </summary>
        /// <param name="serviceAddressCollection">The service address collection.</param>
        /// <param name="name">The name.</param>
        /// <returns>
        ///   <c>true</c> if it is a duplicate; otherwise, <c>false</c>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsDuplicateServiceAddressName(
            ServiceAddressCollection serviceAddressCollection,
            string name)
        {
            try
            {
                // Passing null as the id checks the name against every address in the collection.
                // This suits a name that does not yet belong to any address.
                return IsDuplicateServiceAddressName(
                    serviceAddressCollection,
                    name,
                    null);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(
                    exception,
                    "determining if service address name is unique.");
                throw;
            }
        }

        /// <summary>
        /// Attempts to find the service reference which owns the specified service address.
        /// </summary>
        /// <param name="serviceAddressName">The service address name.</param>
        /// <param name="owner">The owner.</param>
        /// <returns><c>true</c> if an owner was found; otherwise, <c>false</c>.</returns>
        [SuppressMessage("ReSharper", "ReplaceWithSingleCallToFirstOrDefault")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetServiceReferenceOwner(
            string serviceAddressName,
            out TModelDefinition owner)
        {
            try
            {
                // If several references hold an address with this name, the first one in the order
                // Values yields wins.
                owner = ModelDefinitions.
                    Values.
                    Where(modelDefinition => modelDefinition.
                                                 ServiceAddresses.
                                                 Exists(serviceAddress => 
                                                     serviceAddress.Name == serviceAddressName)).
                    FirstOrDefault();

                // When no reference matches, owner is left null and the result is false.
                return owner != null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(
                    exception,
                    "finding service reference owner.");
                throw;
            }
        }

        /// <summary>
        /// Saves the specified model definition.
        /// </summary>
        /// <param name="modelDefinition">The model definition.</param>
        /// <param name="operatingContext">The operating context.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Save(
            TModelDefinition modelDefinition,
            IOperatingContext operatingContext)
        {
            try
            {
                // The reference itself is saved before its addresses. If the base save throws, no
                // address is saved.
                base.Save(
                    modelDefinition,
                    operatingContext);

                // ToList takes a snapshot of the pending addresses before SaveAll runs, so changes
                // SaveAll makes to their flags cannot alter the list mid-save. Addresses that are
                // unchanged are skipped.
                var serviceAddressesToSave = modelDefinition.
                                                ServiceAddresses.
                                                Where(serviceAddress => serviceAddress.RequiresSave ||
                                                                        serviceAddress.RequiresNameChange).
                                                ToList();
                ServiceAddressService.Current.SaveAll(serviceAddressesToSave, operatingContext);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(
                    exception,
                    "saving service addresses");
                throw;
            }
        }
        #endregion //Methods
    }
}
