/*
 * Keeps track of a project's external reference resources: files that belong to a library and are
 * copied into the project's own storage. Lookups by id or by name go through
 * RetrieveExternalReferenceResources, which reads resource records from the DAO for the current
 * project and turns each one into an ExternalReferenceResource. Persist copies the source file
 * into the resource's persistence path and turns on version control tracking. Each public method
 * logs any exception with context and then rethrows it, so callers still see the failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.Project;
using MiriRa.Utility;
using Renravel.Dal.Interface;

namespace MiriRa.ExternalService
{
    [Singleton]
    public class ExternalReferenceResourceService : ModelDefinitionResourceServiceBase<IExternalReferenceResource>, IExternalReferenceResourceService
    {
        /// <summary>
        /// Data-access object used for every resource read; it is given once through the
        /// constructor.
        /// </summary>
        private readonly IExternalReferenceResourceDao _externalReferenceResourceDao;

        /// <summary>
        /// Resolved from the service factory on each access rather than cached, so it always
        /// returns whatever singleton the factory currently holds.
        /// </summary>
        public static IExternalReferenceResourceService Current => Renravel.Common.ServiceLocation.ServiceFactory.Current.GetSingleton<IExternalReferenceResourceService>();

        public ExternalReferenceResourceService(IExternalReferenceResourceDao externalReferenceResourceDao)
        {
            _externalReferenceResourceDao = externalReferenceResourceDao;
        }

        public override ModelResourceType ModelResourceType => ModelResourceType.ExternalReferenceResourceDefinition;

        #region IEditableComponentService Implementation

        /// <summary>
        /// Explicit interface entry so generic editable-component code can look resources up; it
        /// delegates to the typed FindById below.
        /// </summary>
        IEditableComponent IEditableComponentService.FindById(Identifier identifier)
        {
            try
            {
                return FindById(identifier);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding external reference resource with id [{0}]", identifier);
                throw;
            }
        }

        #endregion

        #region IModelDefinitionResourceServiceBase<IExternalReferenceResource> Implementation

        public override void AddModelDefinitionResources(IList<IExternalReferenceResource> modelDefinitionResources, MiriRa.BoundedContext.IOperatingContext operatingContext)
        {
            try
            {
                // Null entries are skipped rather than rejected. The others are stored under their
                // own Id, along with the operating context.
                foreach (var modelDefinitionResource in modelDefinitionResources)
                {
                    if (modelDefinitionResource != null)
                    {
                        ModelDefinitionResources.Add(modelDefinitionResource.Id, modelDefinitionResource, operatingContext);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "adding model definition resources");
                throw;
            }
        }

        public IExternalReferenceResource FindByName(string referenceName, ILibraryDefinition libraryDefinition)
        {
            try
            {
                // FirstOrDefault gives null when no name matches. The match uses ordinal,
                // case-sensitive string equality, so "Ref" and "ref" count as different names.
                return RetrieveExternalReferenceResources(libraryDefinition).FirstOrDefault(resource => resource.Name == referenceName);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding external reference resource with name [{0}]", referenceName);
                throw;
            }
        }

        public IExternalReferenceResource FindByName(string referenceName, ILibraryDefinition libraryDefinition, IExternalReferenceDefinition externalReferenceDefinition)
        {
            try
            {
                // Same as the overload above, but each candidate resource is built with the given
                // external reference definition attached before names are compared.
                return RetrieveExternalReferenceResources(libraryDefinition, externalReferenceDefinition).FirstOrDefault(resource => resource.Name == referenceName);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding external reference resource with name [{0}]", referenceName);
                throw;
            }
        }

        public bool IsDuplicateReferenceResource(string referenceResourcePath, IProjectDefinition projectDefinition, ILibraryDefinition libraryDefinition)
        {
            try
            {
                // An empty path is never a duplicate, so the file system is not checked.
                if (!referenceResourcePath.IsNotEmpty())
                {
                    return false;
                }
                var baseReferencePath = FileSystemPathService.Current.GetExternalReferenceResourceBasePath(projectDefinition, libraryDefinition);
                // Only the file name counts. For example, "D:\in\a.dll" and "E:\other\a.dll" both
                // map to "a.dll" under the library's base path, so either one is a duplicate if
                // that file already exists there.
                var resourceFileName = Path.GetFileName(referenceResourcePath);
                var fullResourcePath = Path.Combine(baseReferencePath, resourceFileName);
                return FileSystemAccessService.Current.FileExists(fullResourcePath);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "checking whether the File is a duplicate reference [{0}]", referenceResourcePath);
                throw;
            }
        }

        public override void Persist(IExternalReferenceResource modelDefinitionResource)
        {
            try
            {
                // The copy happens only when the version control status allows a change. If it
                // does not, the method returns without writing and without raising an error.
                if (Project.ProjectLocationService
                    .Current
                    .GetVersionControlStatusInfo(Project.ProjectDefinition.Current, modelDefinitionResource)
                    .VersionControlStatus.IsChangeAllowed())
                {
                    var persistencePath = modelDefinitionResource.PersistencePathDetails.GetPersistencePath();
                    Guard.State(FileSystemAccessService.Current.IsReadOnly(persistencePath), "Cannot save to a read-only file.");

                    // Creates the target folder first so that the write does not fail on a new
                    // library path.
                    FileSystemAccessService.Current.CreateDirectory(Path.GetDirectoryName(persistencePath));
                    // The resource's content comes from its ExternalFilePath, which is a file
                    // outside the project. The stream is disposed only after both the write and
                    // the tracking step have finished.
                    using (var stream = File.OpenRead(modelDefinitionResource.ExternalFilePath))
                    {
                        FileSystemAccessService.Current.Write(persistencePath, stream);
                        EnableVersionControlTracking(modelDefinitionResource);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "saving the external reference resource [{0}]", modelDefinitionResource);
                throw;
            }
        }
        #endregion

        #region IExternalReferenceResourceService Implementation

        public IExternalReferenceResource FindById(Identifier identifier)
        {
            try
            {
                Guard.NullArgument(identifier, "identifier");
                // This searches every library of the current project, so each call reads the
                // records of all of them until a match is found.
                return RetrieveExternalReferenceResources().FirstOrDefault(resource => resource.Id == identifier);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding external reference resource with id [{0}]", identifier);
                throw;
            }
        }

        public IEnumerable<IExternalReferenceResource> RetrieveExternalReferenceResources()
        {
            try
            {
                // SelectMany is deferred, so the per-library DAO reads happen only when the caller
                // enumerates. An exception thrown during that enumeration is raised outside this
                // try block.
                return ProjectDefinition.Current.Libraries.SelectMany(RetrieveExternalReferenceResources);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving external reference resources");
                throw;
            }
        }

        public IEnumerable<IExternalReferenceResource> RetrieveExternalReferenceResources(ILibraryDefinition libraryDefinition)
        {
            try
            {
                // The DAO is queried at once, but the Select projection is deferred. New
                // ExternalReferenceResource objects are created on every enumeration, so the
                // results are never cached instances.
                return _externalReferenceResourceDao.RetrieveExternalReferenceResources(
                            ProjectDefinition.Current.ProjectDco,
                            libraryDefinition.LibraryDco).Select(resourceDao => new ExternalReferenceResource(resourceDao.Name, resourceDao.Library));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving external reference resources");
                throw;
            }
        }

        public IEnumerable<IExternalReferenceResource> RetrieveExternalReferenceResources(ILibraryDefinition libraryDefinition, IExternalReferenceDefinition externalReferenceDefinition)
        {
            try
            {
                // Each resource gets the same external reference definition. This is the only
                // difference from the overload above.
                return _externalReferenceResourceDao.RetrieveExternalReferenceResources(
                            ProjectDefinition.Current.ProjectDco,
                            libraryDefinition.LibraryDco).Select(resourceDao => new ExternalReferenceResource(resourceDao.Name, resourceDao.Library, externalReferenceDefinition));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving external reference resources");
                throw;
            }
        }

        #endregion
    }
}
