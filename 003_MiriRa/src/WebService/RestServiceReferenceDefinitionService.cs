/*
 * Manages REST service reference model definitions as a singleton. When loading, it deserializes
 * them from XML, adds them to the inherited ModelDefinitions collection and registers their
 * service addresses; when saving, it serializes them back to XML. For referenced IDs that have no
 * definition it creates numbered placeholder definitions, one per ID. It also caches REST service
 * information parsed from JSON, keyed by reference ID and then by service address. The cache is
 * dropped when the timestamp updates, and the cache, placeholders and counter are all cleared when
 * a project load begins or all definitions are removed.
 */
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Events;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility.ExternalBehavior.RestService;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Events;
using MiriRa.Project;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace MiriRa.WebService
{
    [Singleton]
    public class RestServiceReferenceDefinitionService : ServiceReferenceDefinitionService<IRestServiceReferenceDefinition>, IRestServiceReferenceDefinitionService
    {
        /// <summary>
        /// Guards unknownResCount, so the increment and the reset to zero never interleave across
        /// threads.
        /// </summary>
        private readonly object lockObj = new object();
        /// <summary>
        /// Placeholder definitions keyed by the missing model ID, so repeated requests for the same
        /// ID return the same placeholder.
        /// </summary>
        private readonly ConcurrentDictionary<Identifier, IRestServiceReferenceDefinition> missingServiceReferences;

        /// <summary>
        /// Two-level cache: the outer key is the reference definition Id, the inner key is the
        /// service address Id, and the value is the information parsed from JSON.
        /// </summary>
        private readonly ConcurrentDictionary<Identifier, ConcurrentDictionary<Identifier, RestServiceInformation>> restServiceInformation;

        private readonly IRestServiceReferenceDefinitionXmlSerializer restServiceReferenceDefinitionXmlSerializer;
        /// <summary>
        /// Number given to each new placeholder; it starts at 0 and is reset to 0 whenever the
        /// placeholders are cleared.
        /// </summary>
        private int unknownResCount;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RestServiceReferenceDefinitionService(IRestServiceReferenceDefinitionXmlSerializer restServiceReferenceDefinitionXmlSerializer)
        {
            this.restServiceReferenceDefinitionXmlSerializer = restServiceReferenceDefinitionXmlSerializer;
            this.missingServiceReferences = new ConcurrentDictionary<Identifier, IRestServiceReferenceDefinition>();
            this.restServiceInformation = new ConcurrentDictionary<Identifier, ConcurrentDictionary<Identifier, RestServiceInformation>>();
            // Every project load start clears the caches, placeholders and counter before new
            // definitions arrive.
            ProjectLoadBeginEvent.SubscribeUsing(OnProjectLoadBegin);
        }

        public static IRestServiceReferenceDefinitionService Current
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Resolves the registered singleton through ServiceFactory instead of holding a
                // static reference.
                return ServiceFactory.Current.GetSingleton<IRestServiceReferenceDefinitionService>();
            }
        }

        public override ModelType ModelType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ModelType.RestServiceReference; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void LoadModelDefinitions(IList<ModelDefinitionDco> modelDefinitionDcos, IOperatingContext operatingContext)
        {
            try
            {
                foreach (ModelDefinitionDco modelDefinitionDco in modelDefinitionDcos)
                {
                    // Each DCO's XML is deserialized together with its library; a null result is
                    // skipped and nothing is registered for it.
                    var restServiceReferenceDefinition = this.restServiceReferenceDefinitionXmlSerializer.Deserialize(modelDefinitionDco.ModelDefinitionXml, modelDefinitionDco.Library);

                    if (restServiceReferenceDefinition != null)
                    {
                        this.ModelDefinitions.Add(restServiceReferenceDefinition.Id, restServiceReferenceDefinition, operatingContext);
                        // The definition's service addresses are registered under the same
                        // operating context as the definition itself.
                        ServiceAddressService.Current.AddModelDefinitionResources(restServiceReferenceDefinition.ServiceAddresses.ToList(), operatingContext);
                    }
                }
            }
            catch (Exception exception)
            {
                // Definitions added before the failing DCO stay in ModelDefinitions; nothing is
                // rolled back before the exception is rethrown.
                ExceptionLogger.LogException(exception, "loading rest service reference definitions");
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Persist(IRestServiceReferenceDefinition modelDefinition)
        {
            try
            {
                // Serializes to XML and hands it, with the path taken from PersistencePathDetails,
                // to the base Persist overload.
                Persist(this.restServiceReferenceDefinitionXmlSerializer.Serialize(modelDefinition), modelDefinition.PersistencePathDetails.GetPersistencePath());
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "persisting rest service reference definition [{0}]", modelDefinition);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IRestServiceReferenceDefinition CreateMissingRestServiceReference(Identifier missingModelId, LibraryDco libraryDco)
        {
            try
            {
                // GetOrAdd returns the existing placeholder for a known ID; otherwise the factory
                // builds one and registers it under the current project's context, not a
                // caller-supplied one.
                return missingServiceReferences.GetOrAdd(missingModelId, currentModelId =>
                {
                    // Takes the next counter value, so after a clear the first placeholder gets 0
                    // and the next gets 1.
                    var missingRestServiceReferenceDefinition = new MissingRestServiceReferenceDefinition(currentModelId, libraryDco, GetNextUnknownResCount());
                    this.ModelDefinitions.Add(currentModelId, missingRestServiceReferenceDefinition, ProjectDefinition.Current.Context);

                    return missingRestServiceReferenceDefinition;
                });
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating missing rest service reference for ID [{0}]", missingModelId);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RestServiceInformation RetrieveRestServiceInformation(IRestServiceReferenceDefinition restServiceReferenceDefinition, Identifier serviceAddressId, string jsonContent, bool force = false)
        {
            try
            {
                // Forcing drops only this address's cached entry, so the lookup below misses and
                // jsonContent is parsed again.
                if (force)
                {
                    RemoveRestServiceInformation(restServiceReferenceDefinition, serviceAddressId);
                }

                // With no entry for this reference, a fresh inner dictionary is created; it is
                // stored in the outer cache only if parsing succeeds.
                if (!this.restServiceInformation.TryGetValue(restServiceReferenceDefinition.Id, out var addressRestServiceInformation))
                {
                    addressRestServiceInformation = new ConcurrentDictionary<Identifier, RestServiceInformation>();
                    return GetRestServiceInformation(restServiceReferenceDefinition, serviceAddressId, jsonContent, addressRestServiceInformation);
                }

                if (!addressRestServiceInformation.TryGetValue(serviceAddressId, out var restServiceInformation))
                {
                    // The reference is cached but this address is not, so the parsed result is
                    // added to the existing inner dictionary.
                    return GetRestServiceInformation(restServiceReferenceDefinition, serviceAddressId, jsonContent, addressRestServiceInformation);
                }

                // Cache hit: jsonContent is ignored and the earlier parsed object is returned.
                return restServiceInformation;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving the REST Service information for the Rest Service Reference [{0}]", restServiceReferenceDefinition);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IList<IRestServiceProcessDefinition> RetrieveRestServiceProcesses(IOperatingContext operatingContext, IRestServiceReferenceDefinition restServiceReferenceDefinition)
        {
            try
            {
                // Loads all REST process definitions in the context, keeps those whose
                // ServiceReference equals this reference, and orders them by Name.
                return RestServiceProcessDefinitionService.Current.RetrieveDefinitions(operatingContext).Where(processDefinition => Equals(processDefinition.ServiceReference, restServiceReferenceDefinition)).OrderBy(processDefinition => processDefinition.Name).ToList();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving REST service processes for service reference [{0}]", restServiceReferenceDefinition);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsDuplicateSecurityName<TSecurityDefinition>(SecurityDefinitionCollection<TSecurityDefinition> securityDefinitions, string name, Identifier id)
            where TSecurityDefinition : ISecurityDefinition
        {
            try
            {
                // A name is a duplicate when another definition has the same name but a different
                // Id; the string comparison is ordinal and case-sensitive.
                return securityDefinitions.Exists(securityDefinition => securityDefinition.Name == name && securityDefinition.Id != id);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if security name is a duplicate.");
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsDuplicateSecurityName<TSecurityDefinition>(SecurityDefinitionCollection<TSecurityDefinition> securityDefinitions, string name)
            where TSecurityDefinition : ISecurityDefinition
        {
            try
            {
                // Passes null as the Id to exclude, so every definition with that name whose Id
                // differs from null counts as a duplicate.
                return IsDuplicateSecurityName(securityDefinitions, name, null);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if security name is a duplicate.");
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IRestSecurityDefinition RetrieveRestSecurityDefinition(IRestServiceReferenceDefinition restServiceReferenceDefinition, Identifier securityDefinitionId)
        {
            try
            {
                // Returns null when no Id matches; SingleOrDefault throws if more than one
                // matches, and that exception is logged and rethrown.
                return restServiceReferenceDefinition.MasterRestSecurityDefinitions.SingleOrDefault(restSecurityDefinition => restSecurityDefinition.Id == securityDefinitionId);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving rest security definition with identifier [{0}].", securityDefinitionId);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void RemoveAllDefinitions()
        {
            try
            {
                // Placeholders are removed and caches emptied before the base class removes the
                // remaining definitions.
                ClearLocalCollections();
                base.RemoveAllDefinitions();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "removing all model definitions");
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnTimestampUpdated()
        {
            base.OnTimestampUpdated();
            // Any timestamp update invalidates every cached REST service information entry.
            RemoveRestServiceInformation();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private RestServiceInformation GetRestServiceInformation(IRestServiceReferenceDefinition restServiceReferenceDefinition, Identifier serviceAddressId, string jsonContent, ConcurrentDictionary<Identifier, RestServiceInformation> addressRestServiceInformation)
        {
            // A null parse result is returned but not cached, so the next call parses again.
            var newRestServiceInformation = RestServiceUtil.GetRestServiceInformation(jsonContent);

            if (newRestServiceInformation != null)
            {
                // TryAdd keeps any entry already present, but this call still returns its own
                // newly parsed object.
                addressRestServiceInformation.TryAdd(serviceAddressId, newRestServiceInformation);
                this.restServiceInformation.TryAdd(restServiceReferenceDefinition.Id, addressRestServiceInformation);
            }

            return newRestServiceInformation;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveRestServiceInformation()
        {
            // Empties the whole cache for every reference and address.
            this.restServiceInformation.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveRestServiceInformation(IRestServiceReferenceDefinition restServiceReferenceDefinition, Identifier serviceAddressId)
        {
            if (this.restServiceInformation.TryGetValue(restServiceReferenceDefinition.Id, out var addressRestServiceInformation))
            {
                // Removes only the given address; other addresses of the same reference stay
                // cached, and the inner dictionary stays in place even if empty.
                addressRestServiceInformation.TryRemove(serviceAddressId, out _);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private int GetNextUnknownResCount()
        {
            lock (lockObj)
            {
                // Post-increment returns the value before increasing it, so successive calls yield
                // 0, 1, 2.
                return unknownResCount++;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearLocalCollections()
        {
            RemoveRestServiceInformation();
            ClearModelDefinitionCollections();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearModelDefinitionCollections()
        {
            // Each placeholder is also removed from the inherited definition collection, not just
            // from the local dictionary.
            foreach (var missingServiceReference in this.missingServiceReferences.Values)
            {
                RemoveDefinition(missingServiceReference);
            }

            ClearUnknownResCount();
            // The counter is reset and the dictionary emptied only after every placeholder has
            // been removed.
            this.missingServiceReferences.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearUnknownResCount()
        {
            lock (lockObj)
            {
                unknownResCount = 0;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnProjectLoadBegin(ProjectLoadBeginEventData projectLoadBeginEventData)
        {
            ClearLocalCollections();
        }
    }
}
