using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility.ExternalBehavior.SoapService;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Events;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using MiriRa.WebService.SoapReference;

namespace MiriRa.WebService
{
    /// <summary>
    /// <see cref="IServiceReferenceDefinitionService{ISoapServiceReferenceDefinition}"/> implementation for soap services.
    /// </summary>
    [Singleton]
    public class SoapServiceReferenceDefinitionService
        : ServiceReferenceDefinitionService<ISoapServiceReferenceDefinition>, ISoapServiceReferenceDefinitionService
    {
        #region Non-public data
        private readonly object LockObject;
        private readonly ConcurrentDictionary<Identifier, ISoapServiceReferenceDefinition> MissingDefinitions;
        private readonly ConcurrentDictionary<Identifier, ConcurrentDictionary<Identifier, SoapServiceInformation>> SoapServiceData;
        private readonly ISoapServiceReferenceDefinitionXmlSerializer SoapServiceReferenceDefinitionXmlSerializer;
        private int InstanceCounter;
        #endregion

        #region Construction and Destruction
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="soapServiceReferenceDefinitionXmlSerializer">The soap service reference XML serializer.</param>
        public SoapServiceReferenceDefinitionService(
            ISoapServiceReferenceDefinitionXmlSerializer soapServiceReferenceDefinitionXmlSerializer)
        {
            LockObject = new object();
            SoapServiceReferenceDefinitionXmlSerializer = soapServiceReferenceDefinitionXmlSerializer;
            MissingDefinitions = new ConcurrentDictionary<Identifier, ISoapServiceReferenceDefinition>();
            SoapServiceData =
                new ConcurrentDictionary<Identifier, ConcurrentDictionary<Identifier, SoapServiceInformation>>();

            // The handler is registered in the constructor, so even a singleton that has never
            // been used clears its state when a project starts loading.
            ProjectLoadBeginEvent.SubscribeUsing(HandleProjectLoadBeginEvent);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the type of the model, never <c>null</c>.
        /// </summary>
        public override ModelType ModelType => ModelType.SoapServiceReference;

        /// <summary>
        /// Gets teh current instance of this class.
        /// </summary>
        public static ISoapServiceReferenceDefinitionService Current =>
            ServiceFactory.Current.GetSingleton<ISoapServiceReferenceDefinitionService>();
        #endregion

        #region Public methods
        /// <summary>
        /// Loads the model definitions from this model type.
        /// </summary>
        /// <param name="modelDefinitionDcos">The model definition data carriers that will be loaded.</param>
        /// <param name="operatingContext">The operating context.</param>
        public override void LoadModelDefinitions(
            IList<ModelDefinitionDco> modelDefinitionDcos,
            IOperatingContext operatingContext)
        {
            try
            {
                foreach (var modelDefinitionDco in modelDefinitionDcos)
                {
                    // Deserialize may return null, and such entries are skipped without error. Any
                    // exception is logged and rethrown, which stops the rest of the list from
                    // loading.
                    var modelDefinition = SoapServiceReferenceDefinitionXmlSerializer.Deserialize(
                        modelDefinitionDco.ModelDefinitionXml, modelDefinitionDco.Library);
                    if (modelDefinition != null)
                    {
                        ModelDefinitions.Add(modelDefinition.Id, modelDefinition, operatingContext);
                        // The service addresses of each loaded definition are registered in the
                        // same operating context as the definition itself.
                        ServiceAddressService.Current.AddModelDefinitionResources(
                            modelDefinition.ServiceAddresses.ToList(), operatingContext);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, @"loading soap service reference definitions");
                throw;
            }
        }

        /// <summary>
        /// Persists the specified model definition.
        /// </summary>
        /// <param name="modelDefinition">The model definition to be persisted.</param>
        public override void Persist(ISoapServiceReferenceDefinition modelDefinition)
        {
            try
            {
                var modelDefinitionXml = SoapServiceReferenceDefinitionXmlSerializer.Serialize(modelDefinition);
                var persistencePath = modelDefinition.PersistencePathDetails.GetPersistencePath();
                Persist(modelDefinitionXml, persistencePath);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(
                    ex, @"persisting soap service reference definition [{0}]", modelDefinition);
                throw;
            }
        }

        /// <summary>
        /// Creates a missing soap service reference for the given ID and project.
        /// </summary>
        /// <param name="missingModelId">The ID of the soap service reference that is missing.</param>
        /// <param name="libraryDco">The library to create the missing reference in.</param>
        /// <returns>A <see cref="MissingSoapServiceReferenceDefinition"/>.</returns>
        public ISoapServiceReferenceDefinition CreateMissingSoapServiceReference(
            Identifier missingModelId, LibraryDco libraryDco)
        {
            try
            {
                // GetOrAdd gives one placeholder per ID, so later requests for the same missing ID
                // get the same instance back. Under a race the factory may run more than once, and
                // each run consumes an instance number and adds to ModelDefinitions, although only
                // one result is stored.
                return MissingDefinitions.GetOrAdd(
                    missingModelId,
                    currentModelId =>
                        {
                            var missingModelDefinition = new MissingSoapServiceReferenceDefinition(
                                currentModelId, libraryDco, GetNextInstanceNumber());
                            // The placeholder is registered in the current project's context, not
                            // in any context passed by the caller, so lookups by ID resolve to it
                            // like a normal definition.
                            ModelDefinitions.Add(
                                currentModelId, missingModelDefinition, ProjectDefinition.Current.Context);
                            return missingModelDefinition;
                        });
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(
                    ex, @"creating missing soap service reference for ID [{0}]", missingModelId);
                throw;
            }
        }

        /// <summary>
        /// Retrieveses the SoapServiceInformation for the given <see cref="ISoapServiceReferenceDefinition"/>.  Throws an exception if the serviceReference is null.
        /// </summary>
        /// <param name="soapServiceReferenceDefinition">The soap service reference definition that contains the SoapServiceInformation.</param>
        /// <param name="serviceAddressId">The identifier of the service address.</param>
        /// <param name="wsdlContent">The WSDL content.</param>
        /// <param name="force">if set to <c>true</c> will force recreation of data.</param>
        /// <returns>SoapServiceInformation</returns>
        public SoapServiceInformation RetrieveSoapServiceInformation(
            ISoapServiceReferenceDefinition soapServiceReferenceDefinition, Identifier serviceAddressId,
            string wsdlContent, bool force = false)
        {
            try
            {
                // Forcing drops only this address's entry. The lookup below then misses and
                // rebuilds it from the supplied WSDL content.
                if (force) RemoveSoapServiceInformation(soapServiceReferenceDefinition, serviceAddressId);
                SoapServiceInformation value;
                // The cache is keyed first by reference ID and then by service address ID. A
                // reference with no entry yet gets a fresh inner dictionary, which is only stored
                // once parsing succeeds.
                if (!SoapServiceData.TryGetValue(
                    soapServiceReferenceDefinition.Id, out var serviceAddressesWithData))
                {
                    serviceAddressesWithData = new ConcurrentDictionary<Identifier, SoapServiceInformation>();
                    value = CreateSoapServiceInformation(soapServiceReferenceDefinition, serviceAddressId, wsdlContent,
                        serviceAddressesWithData);
                }
                else if (!serviceAddressesWithData.TryGetValue(serviceAddressId, out value))
                {
                    value = CreateSoapServiceInformation(soapServiceReferenceDefinition, serviceAddressId, wsdlContent,
                        serviceAddressesWithData);
                }

                // This may be null when the WSDL could not be turned into service information. A
                // null result is not cached, so the next call parses again.
                return value;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, @"retrieving the Soap Service information for the Soap Service Reference [{0}]", soapServiceReferenceDefinition);
                throw;
            }
        }

        /// <summary>
        /// Retrieveses the SoapService processes for this SoapServiceReference in the given <see cref="AppDomainContext"/> operating context.
        /// </summary>
        /// <param name="operatingContext">The operating context that the SoapService processes will be retrieved in.</param>
        /// <param name="soapServiceReferenceDefinition">The soap service reference definition.</param>
        /// <returns>An immutable list of SoapService processes for this SoapServiceReference.</returns>
        public IList<ISoapServiceProcessDefinition> RetrieveSoapServiceProcesses(
            IOperatingContext operatingContext, ISoapServiceReferenceDefinition soapServiceReferenceDefinition)
        {
            try
            {
                // Processes are matched on their service reference with Equals and sorted by name.
                // An empty list means no process in that context uses this reference.
                return SoapServiceProcessDefinitionService.Current.RetrieveDefinitions(operatingContext)
                    .Where(processDefinition => Equals(
                        processDefinition.ServiceReference, soapServiceReferenceDefinition))
                    .OrderBy(processDefinition => processDefinition.Name)
                    .ToList();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(
                    ex, @"retrieving Soap service processes for service reference [{0}]", soapServiceReferenceDefinition);
                throw;
            }
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Removes all definitions.
        /// </summary>
        public override void RemoveAllDefinitions()
        {
            try
            {
                // The cache and placeholders are cleared before the base removes definitions.
                // Placeholders are removed through RemoveDefinition while they are still tracked
                // in MissingDefinitions.
                RemoveAllProperties();
                base.RemoveAllDefinitions();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, @"removing all model definitions");
                throw;
            }
        }

        /// <summary>
        /// Called when <see cref="ModelServiceBase{TModelDefinition}.Timestamp"/> is updated with a new value.
        /// </summary>
        protected override void OnTimestampUpdated()
        {
            base.OnTimestampUpdated();
            // Any timestamp change throws away all parsed WSDL data, so later retrievals reparse
            // from whatever content the caller supplies.
            ClearSoapServiceData();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Creates the soap service information.
        /// </summary>
        /// <param name="soapServiceReferenceDefinition">The soap service reference definition.</param>
        /// <param name="serviceAddressId">The service address identifier.</param>
        /// <param name="wsdlContent">Content of the WSDL.</param>
        /// <param name="definitionDictionary">The definition dictionary.</param>
        /// <returns>SoapServiceInformation.</returns>
        private SoapServiceInformation CreateSoapServiceInformation(
            ISoapServiceReferenceDefinition soapServiceReferenceDefinition, Identifier serviceAddressId,
            string wsdlContent, ConcurrentDictionary<Identifier, SoapServiceInformation> definitionDictionary)
        {
            // Nothing is stored when parsing yields null, so a failed parse leaves the cache as it
            // was.
            var soapServiceInformation = SoapServiceUtil.GetSoapServiceInformation(wsdlContent);
            if (soapServiceInformation != null)
            {
                // TryAdd keeps an existing entry if another thread added one first. The value
                // returned is still this call's object, so two concurrent callers can receive
                // different instances.
                definitionDictionary.TryAdd(serviceAddressId, soapServiceInformation);
                // For a new reference this publishes the inner dictionary. If another thread
                // already published one, this dictionary and its entry are discarded.
                SoapServiceData.TryAdd(soapServiceReferenceDefinition.Id, definitionDictionary);
            }

            return soapServiceInformation;
        }

        /// <summary>
        /// Removes all properties.
        /// </summary>
        private void RemoveAllProperties()
        {
            ClearSoapServiceData();
            ResetInstanceNumbers();
        }

        /// <summary>
        /// Clears the cached soap service information.
        /// </summary>
        private void ClearSoapServiceData()
        {
            SoapServiceData.Clear();
        }

        /// <summary>
        /// Removes the soap service information for the given <see cref="ISoapServiceReferenceDefinition"/> and service address combination.  Throws an exception if the definition is null.
        /// </summary>
        /// <param name="soapServiceReferenceDefinition">The soap service reference definition.</param>
        /// <param name="serviceAddressId">The service address identifier.</param>
        private void RemoveSoapServiceInformation(
            ISoapServiceReferenceDefinition soapServiceReferenceDefinition, Identifier serviceAddressId)
        {
            if (SoapServiceData.TryGetValue(soapServiceReferenceDefinition.Id, out var serviceAddressesWithData))
            {
                serviceAddressesWithData.TryRemove(serviceAddressId, out var _);
            }
        }

        /// <summary>
        /// Gets the next instance number for missing definitions.
        /// </summary>
        /// <returns>System.Int32.</returns>
        private int GetNextInstanceNumber()
        {
            lock (LockObject)
            {
                // The post-increment under the lock hands out 0, 1, 2… with no duplicates across
                // threads.
                return InstanceCounter++;
            }
        }

        /// <summary>
        /// Resets the instance numbers.
        /// </summary>
        private void ResetInstanceNumbers()
        {
            // Each placeholder is removed from the model definitions before the tracking
            // dictionary is cleared. Clearing first would leave them registered with no handle to
            // remove them.
            foreach (var missingDefinition in MissingDefinitions.Values)
            {
                RemoveDefinition(missingDefinition);
            }

            // The counter is reset while placeholders are being dropped, so numbering starts again
            // at 0 for the next set of missing references.
            ResetInstanceNumber();

            MissingDefinitions.Clear();
        }

        /// <summary>
        /// Resets the instance number.
        /// </summary>
        private void ResetInstanceNumber()
        {
            lock (LockObject)
            {
                InstanceCounter = 0;
            }
        }

        /// <summary>
        /// Handles the project load begin event.
        /// </summary>
        /// <param name="data">The data.</param>
        private void HandleProjectLoadBeginEvent(ProjectLoadBeginEventData data)
        {
            // Starting a project load drops the cached WSDL data and every placeholder from the
            // previous project, so none of it carries over.
            RemoveAllProperties();
        }
        #endregion

    }
}
