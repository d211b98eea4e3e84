/*
 * Finds, lists and saves service address resources for the current project. Addresses are read
 * library by library through the injected data access object and rebuilt from their stored names,
 * and FindById searches across all project libraries. Persist chooses between a first write, which
 * also enables version control tracking, and an update that may rename the file before writing its
 * content. Writes go through the file system access service and happen only when version control
 * status permits a change. Failures in public members are logged with context and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Dal.Interface;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.Project;
using MiriRa.TypeDefinition;

namespace MiriRa.WebService
{
	[Singleton]
	public class ServiceAddressService : ModelDefinitionResourceServiceBase<IServiceAddress>, IServiceAddressService
	{
		#region Constructors and Destructors

		public ServiceAddressService(IServiceAddressDao serviceAddressDao)
		{
			this.serviceAddressDao = serviceAddressDao;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Returns the instance that the service factory holds as a singleton for this interface.
		/// </summary>
		public static IServiceAddressService Current
		{
			[UsedImplicitly]
			[DebuggerStepThrough]
			get
			{
				return ServiceFactory.Current.GetSingleton<IServiceAddressService>();
			}
		}

		public override ModelResourceType ModelResourceType
		{
			get { return ModelResourceType.ServiceAddressDefinition; }
		}

		#endregion

		#region Public Methods and Operators

		IEditableComponent IEditableComponentService.FindById(Identifier identifier)
		{
			try
			{
				// The explicit interface member delegates to the public overload below.
				return FindById(identifier);
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "finding service address file with id [{0}]", identifier);
				throw;
			}
		}

		public IEditableComponent FindById(Identifier identifier)
		{
			try
			{
				Guard.NullArgument(identifier, "identifier");

				// Scans the addresses of each library in order and returns the first with a
				// matching id, or null if none match.
				return RetrieveServiceAddresses().FirstOrDefault(serviceAddressFile => serviceAddressFile.Id == identifier);
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "finding service address file with id [{0}]", identifier);
				throw;
			}
		}

		public IEnumerable<IServiceAddress> RetrieveServiceAddresses()
		{
			try
			{
				// SelectMany is lazy, so libraries are queried only when the caller enumerates the
				// result, after this try block has already returned.
				return ProjectDefinition.Current.Libraries.SelectMany(libraryDefinition => RetrieveServiceAddresses(libraryDefinition));
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "retrieving service address resources");
				throw;
			}
		}

		public IEnumerable<IServiceAddress> RetrieveServiceAddresses(ILibraryDefinition libraryDefinition)
		{
			try
			{
				return serviceAddressDao.RetrieveServiceAddresses(ProjectDefinition.Current.ProjectDco, libraryDefinition.LibraryDco).Select(o =>
				                                                                                                                              {
					                                                                                                                              // The stored name must split on '_' or '.' into at
					                                                                                                                              // least three parts. Part 0 is passed as the third
					                                                                                                                              // constructor argument, part 1 is parsed as the
					                                                                                                                              // identifier and part 2 becomes the name. This
					                                                                                                                              // projection also runs lazily, item by item, during
					                                                                                                                              // enumeration.
					                                                                                                                              string[] parts = o.Name.Split(new[] { '_', '.' });
					                                                                                                                              string name1 = parts[0];
					                                                                                                                              var serviceAddressId = Identifier.Parse(parts[1]);
					                                                                                                                              string name = parts[2];
					                                                                                                                              return new ServiceAddress(name, serviceAddressId, name1, o.Library);
				                                                                                                                              });
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "retrieving service address resources");
				throw;
			}
		}

		public override void Persist(IServiceAddress modelDefinitionResource)
		{
			try
			{
				Guard.NullArgument(modelDefinitionResource, "modelDefinitionResource");

				// An existing file is an update. Any pending rename happens first, so the
				// following save writes to the new path.
				if(FileSystemAccessService.Current.FileExists(modelDefinitionResource.PersistencePathDetails.GetPersistencePath()))
				{
					if(modelDefinitionResource.RequiresNameChange)
					{
						PerformNameChange(modelDefinitionResource);
					}

					if(modelDefinitionResource.RequiresSave)
					{
						PerformSave(modelDefinitionResource);
					}
				}
				else
				{
					// A missing file is a new resource: it is written first and then put under
					// version control tracking.
					PerformSave(modelDefinitionResource);
					EnableVersionControlTracking(modelDefinitionResource);
				}
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "saving service address resource");
				throw;
			}
		}

		public override void AddModelDefinitionResources(IList<IServiceAddress> modelDefinitionResources, IOperatingContext operatingContext)
		{
			try
			{
				foreach(IServiceAddress modelDefinitionResource in modelDefinitionResources)
				{
					// Each resource is keyed by its Id in the shared collection, using the
					// caller's operating context.
					ModelDefinitionResources.Add(modelDefinitionResource.Id, modelDefinitionResource, operatingContext);
				}
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "adding model definition resources");
				throw;
			}
		}

		#endregion

		#region Fields

		private readonly IServiceAddressDao serviceAddressDao;

		#endregion

		#region Methods

		private void PerformSave(IModelDefinitionResource modelDefinitionResource)
		{
			// When the version control status does not allow a change, the method returns without
			// writing and without an error.
			if(ProjectLocationService.Current.GetVersionControlStatusInfo(ProjectDefinition.Current, modelDefinitionResource).VersionControlStatus.IsChangeAllowed())
			{
				string pathName = modelDefinitionResource.PersistencePathDetails.GetPersistencePath();

				Guard.State(FileSystemAccessService.Current.IsReadOnly(pathName), "Cannot save to a read-only file.");
				// The target directory is created before writing, so a resource whose folder does
				// not exist yet can still be saved.
				FileSystemAccessService.Current.CreateDirectory(Path.GetDirectoryName(pathName));
				FileSystemAccessService.Current.WriteFile(pathName, modelDefinitionResource.Content);
			}
		}

		private void PerformNameChange(IModelDefinitionResource modelDefinitionResource)
		{
			try
			{
				if(FileSystemAccessService.Current.FileExists(modelDefinitionResource.PersistencePathDetails.GetPersistencePath()))
				{
					// After the library rename, UpdateFilePath refreshes the resource's
					// persistence path, so later saves and lookups use the new location.
					LibraryDefinitionService.Current.Rename(ProjectDefinition.Current, modelDefinitionResource, modelDefinitionResource.NameChangePersistencePathDetailsDco);
					modelDefinitionResource.UpdateFilePath();
				}
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "renaming service address resources [{0}] to [{1}]", modelDefinitionResource.PersistencePathDetails.GetPersistencePath(), modelDefinitionResource.NameChangePersistencePathDetailsDco.GetPersistencePath());
				throw;
			}
		}

		#endregion
	}
}
