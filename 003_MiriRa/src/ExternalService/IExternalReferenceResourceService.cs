using MiriRa.Common;
using MiriRa.Project;

namespace MiriRa.ExternalService
{
    /// <summary>
    /// Name-based lookup of reference resources within a library.
    /// </summary>
    public interface IExternalReferenceResourceService : IModelDefinitionResourceServiceBase<IExternalReferenceResource>
    {
        IExternalReferenceResource FindByName(string referenceName, ILibraryDefinition libraryDefinition);
        /// <summary>
        /// Overload that also takes the definition currently being edited, so that lookup can
        /// account for it.
        /// </summary>
        IExternalReferenceResource FindByName(string referenceName, ILibraryDefinition libraryDefinition, IExternalReferenceDefinition externalReferenceDefinition);

        /// <summary>
        /// Checks if a file with the same name already exists in any library with the same or lower scope than the given one.
        /// </summary>
        /// <param name="referenceResourcePath">The path of the reference resource</param>
        /// <param name="projectDefinition">The project definition of the library where the new reference resource is created</param>
        /// <param name="libraryDefinition">The library definition of the library where the new reference resource is created</param>
        bool IsDuplicateReferenceResource(string referenceResourcePath, IProjectDefinition projectDefinition, ILibraryDefinition libraryDefinition);
    }
}
