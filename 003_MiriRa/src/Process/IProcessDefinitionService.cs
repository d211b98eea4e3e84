/*
 * Declares the process-definition service contract. It combines the inheritance,
 * editable-component and model-definition service bases with process-specific creation, lookups,
 * persistence and owner resolution. Several queries take an IOperatingContext to scope their
 * search. FindOwner and IsCorrectionProcess work from a stored ModelDefinitionDco and report an
 * extra identifier through an out parameter.
 */
using System.Collections.Generic;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.ExternalService;
using MiriRa.Project;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    /// <summary>
    ///     Defines the API for a process definition service.
    /// </summary>
    public interface IProcessDefinitionService
        : IInheritanceService<IProcessDefinition>, IEditableComponentService, IModelDefinitionServiceBase<IProcessDefinition>
    {
        #region Methods

        /// <summary>
        /// Creates a process definition for the given missing model id, in the given library and
        /// under the given owner; unlike the next overload, this one takes no process name.
        /// </summary>
        IProcessDefinition CreateMissingProcess(Identifier missingModelId, LibraryDco libraryDco, IPropertiesProviderModelDefinition ownerModel);

        /// <summary>
        /// Same as the overload above, but also takes the name to give the created process.
        /// </summary>
        IProcessDefinition CreateMissingProcess(string processName, Identifier missingModelId, LibraryDco libraryDco, IPropertiesProviderModelDefinition ownerModel);

        /// <summary>
        /// Returns the owner model for a stored model definition and reports that owner's
        /// identifier through ownerId.
        /// </summary>
        IPropertiesProviderModelDefinition FindOwner(ModelDefinitionDco modelDefinitionDco, out Identifier ownerId);

        IEnumerable<IProcessDefinition> FindProcessImplementations(IProcessDefinition rootProcessDefinition, IOperatingContext operatingContext);

        IEnumerable<IProcessDefinition> FindRestServiceEndpoints(IOperatingContext operatingContext);

        IEnumerable<ITypeDefinition> FindViewProcessListInputTypes();

        IEnumerable<IProcessDefinition> FindGrpcServiceEndpoints(IOperatingContext operatingContext);

        bool HasGrpcServiceEndpoints(IOperatingContext operatingContext);

        bool HasRestServiceEndpoints(IOperatingContext operatingContext);

        /// <summary>
        /// Returns whether the stored model definition is a correction process; forwardProcessId
        /// receives an identifier alongside the result.
        /// </summary>
        bool IsCorrectionProcess(ModelDefinitionDco modelDefinitionDco, out Identifier forwardProcessId);

        void Persist(IProcessDefinition processDefinition);

        long RetrieveLastProcessUpdateTimestamp(IIdentifierProvider processOwner);

        /// <summary>
        /// Saves a whole collection of process definitions in one call for a single project.
        /// </summary>
        void SaveProcessGraph(IEnumerable<IProcessDefinition> processGraph, IProjectDefinition projectDefinition, IOperatingContext operatingContext);

        #endregion
    }
}
