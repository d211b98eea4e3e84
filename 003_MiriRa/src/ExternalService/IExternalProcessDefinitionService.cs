/*
 * Adds operations for external process definitions to the shared model definition service base:
 * creating a definition for a missing model, finding entities usable as parameters, and resolving
 * the external entity and method that a process refers to inside its external reference.
 */
#region

using System.Collections.Generic;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Common.Identifiers;
using MiriRa.Common;
using Renravel.Common.Utility.ExternalBehavior.ExternalReference;
using MiriRa.ExternalService.ExternalReference;
using MiriRa.BoundedContext;
using MiriRa.Entity;

#endregion

namespace MiriRa.ExternalService
{
    public interface IExternalProcessDefinitionService : IModelDefinitionServiceBase<IExternalProcessDefinition>
    {
        /// <summary>
        /// Builds a definition for a model identifier that could not be found, and attaches it to
        /// the given library.
        /// </summary>
        IExternalProcessDefinition CreateMissingExternalProcess(Identifier missingModelId, LibraryDco libraryDco);

        IEnumerable<IEntityDefinition> FindParameterEntities(IOperatingContext operatingContext);

        ExternalEntity FindReferencedExternalEntity(ExternalReferenceDetailInformation referenceDetail, IExternalProcessDefinition externalProcessDefinition);

        /// <summary>
        /// Works like FindReferencedExternalEntity and reads the same
        /// ExternalReferenceDetailInformation, but returns the matching external method.
        /// </summary>
        ExternalMethod FindReferencedExternalMethod(ExternalReferenceDetailInformation referenceDetail, IExternalProcessDefinition externalProcessDefinition);

        /// <summary>
        /// Takes an ExternalMethod, which is the type FindReferencedExternalMethod returns, so that
        /// lookup usually comes first when the method is not already at hand.
        /// </summary>
        ExternalReferenceDataTransferGenerationResult GenerateDataTransferDefinitions(ExternalMethod externalMethod, IExternalReferenceDefinition externalReference, ExternalReferenceDetailInformation externalReferenceInformation, IOperatingContext operatingContext);
    }
}
