/*
 * Loads gRPC service reference definitions from data carriers through the XML serializer into
 * ModelDefinitions, registers their service addresses, persists definitions back as XML, and
 * creates placeholder definitions for referenced models that are missing. It also caches gRPC
 * service information in a two-level concurrent dictionary keyed first by definition Id and then
 * by service address Id. RetrieveGrpcServiceInformation fills the cache lazily. The whole cache is
 * cleared when the base reports a timestamp update, when all definitions are removed, or when a
 * project load begins. Placeholders take sequential numbers from a lock-guarded counter, which is
 * reset to zero whenever the placeholders are cleared.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Events;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Common.Utility.ExternalBehavior.GrpcService;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Events;
using MiriRa.Project;
using MiriRa.WebService.GrpcReference;

namespace MiriRa.WebService
{
    [SingletonAttribute]
    public class GrpcServiceReferenceDefinitionService : ServiceReferenceDefinitionService<IGrpcServiceReferenceDefinition>,
                                                         IGrpcServiceReferenceDefinitionService
    {
        #region Fields

        /// <summary>
        /// Guards only _missingGrpcServiceReferenceCounter, for both its increment and its reset.
        /// </summary>
        private readonly object                                     _lockObject;
        private readonly IGrpcServiceReferenceDefinitionXmlSerializer _grpcServiceReferenceDefinitionXmlSerializer;
        /// <summary>
        /// Holds one placeholder per missing model Id, so repeated requests for the same Id return
        /// the same object; each entry is also registered in ModelDefinitions and removed from
        /// there when cleared.
        /// </summary>
        private readonly ConcurrentDictionary<Identifier, IGrpcServiceReferenceDefinition> _missingGrpcServiceReferences;
        /// <summary>
        /// Outer key is the definition Id and inner key is the service address Id; an inner
        /// dictionary is stored only after its first non-null result.
        /// </summary>
        private readonly ConcurrentDictionary<Identifier, ConcurrentDictionary<Identifier, GrpcServiceInformation>> _cachedGrpcServiceInformation;
        /// <summary>
        /// Counter for placeholder numbers; the first placeholder after a reset gets 0.
        /// </summary>
        private int                                                                         _missingGrpcServiceReferenceCounter;

        #endregion

        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GrpcServiceReferenceDefinitionService(IGrpcServiceReferenceDefinitionXmlSerializer grpcServiceReferenceDefinitionXmlSerializer)
        {
            _lockObject                          = new object();
            _grpcServiceReferenceDefinitionXmlSerializer = grpcServiceReferenceDefinitionXmlSerializer;
            _missingGrpcServiceReferences        = new ConcurrentDictionary<Identifier, IGrpcServiceReferenceDefinition>();
            _cachedGrpcServiceInformation = new ConcurrentDictionary<Identifier, ConcurrentDictionary<Identifier, GrpcServiceInformation>>();

            // Each project load start clears the cache and the placeholders through
            // OnProjectLoadBeginEvent.
            ProjectLoadBeginEvent.SubscribeUsing(OnProjectLoadBeginEvent);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Hides the base Current and resolves this singleton from ServiceFactory, so callers get
        /// the gRPC-specific interface.
        /// </summary>
        public static new IGrpcServiceReferenceDefinitionService Current
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ServiceFactory.Current.GetSingleton<IGrpcServiceReferenceDefinitionService>(); }
        }

        public override ModelType ModelType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ModelType.GrpcServiceReference; }
        }

        #endregion

        #region IModelDefinitionService<IGrpcServiceReferenceDefinition> implementation

        /// <summary>
        /// Each carrier is deserialized with its own library; a null result is skipped, and any
        /// other result is added under its Id and has its service addresses registered. An
        /// exception is logged and rethrown, so later carriers are not processed, while definitions
        /// added earlier remain.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void LoadModelDefinitions(IList<Renravel.Dal.Interface.DataCarrier.ModelDefinitionDco> modelDefinitionDcos,
                                                  IOperatingContext                                   operatingContext)
        {
            try
            {
                foreach (var modelDefinitionDco in modelDefinitionDcos)
                {
                    var grpcServiceReferenceDefinition = _grpcServiceReferenceDefinitionXmlSerializer.Deserialize(modelDefinitionDco.ModelDefinitionXml,
                                                                                                   modelDefinitionDco.Library);
                    if (grpcServiceReferenceDefinition != null)
                    {
                        ModelDefinitions.Add(grpcServiceReferenceDefinition.Id, grpcServiceReferenceDefinition, operatingContext);

                        ServiceAddressService.Current.AddModelDefinitionResources(grpcServiceReferenceDefinition.ServiceAddresses.ToList(), operatingContext);
                    }
                }
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "loading gRPC service reference definitions");
                throw;
            }
        }

        /// <summary>
        /// Serializes to XML and writes it to the path produced by the definition's
        /// PersistencePathDetails, using the base Persist overload.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Persist(IGrpcServiceReferenceDefinition modelDefinition)
        {
            try
            {
                var modelDefinitionXml = _grpcServiceReferenceDefinitionXmlSerializer.Serialize(modelDefinition);
                Persist(modelDefinitionXml, modelDefinition.PersistencePathDetails.GetPersistencePath());
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "persisting gRPC service reference definition [{0}]", modelDefinition);
                throw;
            }
        }

        #endregion

        #region IGrpcServiceReferenceDefinitionService implementation

        /// <summary>
        /// Returns the existing placeholder when missingModelId was seen before; otherwise it
        /// builds one with the next counter value and registers it in ModelDefinitions under the
        /// missing Id with the current project's context.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IGrpcServiceReferenceDefinition CreateMissingGrpcServiceReference(Identifier missingModelId, LibraryDco libraryDco)
        {
            try
            {
                // Let's ensure that there exists a definition for our missing ID
                var missingGrpcServiceReferenceDefinition = _missingGrpcServiceReferences.GetOrAdd(missingModelId, currentModelId => {
                    var missingModelDefinition = new MissingGrpcServiceReferenceDefinition(currentModelId, libraryDco,
                                                                                   GenerateMissingModelId());
                    this.ModelDefinitions.Add(currentModelId, missingModelDefinition, MiriRa.Project.ProjectDefinition.Current.Context);

                    return missingModelDefinition;
                });

                return missingGrpcServiceReferenceDefinition;
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating missing gRPC service reference for ID [{0}]", missingModelId);
                throw;
            }
        }

        /// <summary>
        /// Passing force drops only this definition/address entry, so the lookup below misses and
        /// recomputes it. For example, the first call for definition D and address A computes and
        /// stores A under D; a repeat call returns the cached value; a call for address B computes
        /// it and adds it to D's existing inner dictionary. A null result is not stored, so the
        /// next call tries again, and protoContent is ignored on a cache hit.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GrpcServiceInformation RetrieveGrpcServiceInformation(IGrpcServiceReferenceDefinition grpcServiceReferenceDefinition,
                                                                     Identifier serviceAddressId,
                                                                     string protoContent,
                                                                     bool force = false)
        {

            try
            {
                if (force)
                {
                    ClearCachedGrpcServiceInformation(grpcServiceReferenceDefinition, serviceAddressId);
                }

                GrpcServiceInformation grpcServiceInformation;
                ConcurrentDictionary<Identifier, GrpcServiceInformation> grpcServiceInformationForDefinition;
                if (!_cachedGrpcServiceInformation.TryGetValue(grpcServiceReferenceDefinition.Id,
                                                               out grpcServiceInformationForDefinition))
                {
                    // This new inner dictionary is only published to the outer cache if
                    // GetAndUpdateGrpcServiceInformation gets a non-null result.
                    grpcServiceInformationForDefinition =
                        new ConcurrentDictionary<Identifier, GrpcServiceInformation>();
                    grpcServiceInformation = GetAndUpdateGrpcServiceInformation(
                                                                                grpcServiceReferenceDefinition,
                                                                                serviceAddressId,
                                                                                protoContent,
                                                                                grpcServiceInformationForDefinition);
                }
                else
                {
                    // Found the Definition. Look for the SAID
                    if (!grpcServiceInformationForDefinition.TryGetValue(serviceAddressId,
                                                                         out grpcServiceInformation))
                    {
                        grpcServiceInformation = GetAndUpdateGrpcServiceInformation(
                                                                                    grpcServiceReferenceDefinition,
                                                                                    serviceAddressId,
                                                                                    protoContent,
                                                                                    grpcServiceInformationForDefinition);
                    }
                }

                return grpcServiceInformation;
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving the gRPC Service information for the gRPC Service Reference [{0}]", grpcServiceReferenceDefinition);
                throw;
            }
        }

        /// <summary>
        /// Filters every process definition in the context down to those whose ServiceReference
        /// equals this definition, orders them by Name, and returns them as a new list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IList<IGrpcServiceProcessDefinition> RetrieveGrpcServiceProcesses(IOperatingContext            operatingContext,
                                                                                 IGrpcServiceReferenceDefinition grpcServiceReferenceDefinition)

        {

            try
            {
                return GrpcServiceProcessDefinitionService.Current.RetrieveDefinitions(operatingContext).Where(processDefinition => Equals(processDefinition
                                                                                                                                         .ServiceReference,
                                                                             grpcServiceReferenceDefinition))
                                                   .OrderBy(processDefinition => processDefinition.Name).ToList();

            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving gRPC service processes for service reference [{0}]", grpcServiceReferenceDefinition);
                throw;
            }
        }

        /// <summary>
        /// Clears the cache and removes the placeholders through RemoveDefinition before the base
        /// removes the remaining definitions.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void RemoveAllDefinitions()
        {
            try
            {
                RemoveAllGrpcServiceReferenceDefinitions();

                base.RemoveAllDefinitions();
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "removing all model definitions");
                throw;
            }
        }

        /// <summary>
        /// After the base handles the timestamp change, all cached service information is dropped,
        /// so later retrievals recompute it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnTimestampUpdated()
        {
            base.OnTimestampUpdated();

            ClearCachedGrpcServiceInformation();
        }

        #endregion

        #region Private methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        private GrpcServiceInformation GetAndUpdateGrpcServiceInformation(IGrpcServiceReferenceDefinition grpcServiceReferenceDefinition, 
                                                                Identifier                              serviceAddressId, 
                                                                string                                  protoContent, 
                                                                ConcurrentDictionary<Identifier, GrpcServiceInformation> concurrentDictionary)
        {
            // Uses the address whose Id matches serviceAddressId; when no address matches,
            // FirstOrDefault yields null and reading Address throws, and the caller logs and
            // rethrows that exception.
            var uri = new System.Uri(grpcServiceReferenceDefinition.ServiceAddresses.FirstOrDefault(address => address.Id.Equals(serviceAddressId)).Address);
            var grpcServiceInformation = GrpcServiceUtil.GetGrpcServiceInformation(grpcServiceReferenceDefinition.DisplayName, protoContent, uri.Scheme + "://" + uri.Authority);
            if (grpcServiceInformation != null)
            {
                // If the address key is already present, the stored entry stays unchanged while
                // this call still returns its own result.
                concurrentDictionary.TryAdd(serviceAddressId, grpcServiceInformation);
                // This does nothing when the definition already has an inner dictionary in the
                // cache.
                _cachedGrpcServiceInformation.TryAdd(grpcServiceReferenceDefinition.Id, concurrentDictionary);
            }

            return grpcServiceInformation;
        }
        /// <summary>
        /// Shared by RemoveAllDefinitions and the project-load handler; it clears the cache first
        /// and then the placeholders.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveAllGrpcServiceReferenceDefinitions()
        {
            ClearCachedGrpcServiceInformation();
            ClearMissingGrpcServiceReferenceDefinitions();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearCachedGrpcServiceInformation()
        {
            _cachedGrpcServiceInformation.Clear();
        }

        /// <summary>
        /// Removes a single address entry; the definition's inner dictionary stays in place even if
        /// it becomes empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearCachedGrpcServiceInformation(IGrpcServiceReferenceDefinition grpcServiceReferenceDefinition, Identifier serviceAddressId)
        {
            if (_cachedGrpcServiceInformation.TryGetValue(grpcServiceReferenceDefinition.Id,
                                                          out var concurrentDictionary))
            {
                concurrentDictionary.TryRemove(serviceAddressId, out _);
            }
        }

        /// <summary>
        /// Post-increment under the lock returns the value before the increment, so successive
        /// calls yield 0, 1, 2 and so on.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int GenerateMissingModelId()
        {
            int missingModelId;
            lock (_lockObject)
            {
                missingModelId = _missingGrpcServiceReferenceCounter++;
            }

            return missingModelId;
        }

        /// <summary>
        /// Each placeholder is removed from the base definitions, then the counter is reset and the
        /// dictionary emptied, so the next placeholder starts again at 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearMissingGrpcServiceReferenceDefinitions()
        {
            // We iterate through the existing definitions and remove them from the library reference.
            foreach (var wsdlReferenceDefinition in _missingGrpcServiceReferences.Values)
            {
                this.RemoveDefinition(wsdlReferenceDefinition);
            }

            ResetMissingWebServiceReferenceCounter();

            _missingGrpcServiceReferences.Clear();
        }

        /// <summary>
        /// Uses the same lock as GenerateMissingModelId, so a reset cannot interleave with an
        /// increment.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResetMissingWebServiceReferenceCounter()
        {
            lock (_lockObject)
            {
                _missingGrpcServiceReferenceCounter = 0;
            }
        }

        #endregion

        #region Event handler

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnProjectLoadBeginEvent(ProjectLoadBeginEventData projectLoadBeginEventData)
        {
            RemoveAllGrpcServiceReferenceDefinitions();
        }

        #endregion
    }
}
