#region

using System.Collections.Generic;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Common;
using Renravel.Common.Utility.ExternalBehavior.ExternalReference;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;

#endregion

namespace MiriRa.ExternalService
{
    /// <summary>
    /// Lookups over external reference definitions and the external processes that use them.
    /// </summary>
    public interface IExternalReferenceDefinitionService : IModelDefinitionServiceBase<IExternalReferenceDefinition>
    {
        /// <summary>
        /// Builds a placeholder definition for an identifier that is referenced but could not be
        /// found.
        /// </summary>
        IExternalReferenceDefinition CreateMissingExternalReference(Identifier missingModelId, LibraryDco libraryDco);

        /// <summary>
        /// Returns every definition that uses the given resource, which can be more than one.
        /// </summary>
        IEnumerable<IExternalReferenceDefinition> FindExternalReferenceDefinitions(IExternalReferenceResource resource, IOperatingContext operatingContext);

        /// <summary>
        /// Returns false and sets the out value to null when no definition uses the named resource.
        /// </summary>
        bool TryFindResourceExternalReferenceDefinition(string resourceName, IOperatingContext operatingContext, out IExternalReferenceDefinition externalReferenceDefinition);
        /// <summary>
        /// Returns false and sets the out value to null when no definition has the named
        /// dependency.
        /// </summary>
        bool TryFindDependencyExternalReferenceDefinition(string dependencyName, IOperatingContext operatingContext, out IExternalReferenceDefinition externalReferenceDefinition);

        /// <summary>
        /// Returns only references that at least one external process uses.
        /// </summary>
        IEnumerable<IExternalReferenceDefinition> FindExternalReferencesAssociatedWithExternalProcesses(IOperatingContext operatingContext);

        /// <summary>
        /// Returns the external processes that are built on the given reference.
        /// </summary>
        IEnumerable<IExternalProcessDefinition> RetrieveExternalProcessDefinitions(IOperatingContext operatingContext, IExternalReferenceDefinition externalReferenceDefinition);

        /// <summary>
        /// Gets the technical detail of a reference definition
        /// </summary>
        ExternalReferenceDetailInformation RetrieveExternalReferenceDetail(IExternalReferenceDefinition externalReferenceDefinition);

        /// <summary>
        /// Checks if an external reference resource of the given name is used by any
        /// other external reference in the current library
        /// </summary>
        /// <param name="referenceResourceName">The name of the external reference resource</param>
        /// <param name="currentExternalReferenceDefinition">The current external reference definition</param>
        /// <param name="operatingContext">The operating context</param>
        bool IsReferenceResourceInUse(string referenceResourceName, IExternalReferenceDefinition currentExternalReferenceDefinition, IOperatingContext operatingContext);
    }
}
