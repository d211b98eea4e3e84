/*
 * Reads and writes library descriptors as XML and collects the libraries and model definitions a
 * project uses. RetrieveLibraryData gets descriptor file entries from the library file-system DAO,
 * and CreateLibraryDcos walks them recursively, parsing each file through DeserializeLibraryData
 * and keeping only the libraries the project uses. RetrieveModels resolves one library's path and
 * loads each model kind through a factory-created model definition DAO. Each public method except
 * SerializeLibraryData logs a failure with a name for context and then rethrows the original
 * exception.
 */
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Renravel.Dal
{
	public class LibraryDao : ILibraryDao
	{
		private readonly IFileSystemAccessService fileSystemAccessService;
		private readonly ILibraryFileSystemDao libraryFileSystemDao;
		private readonly ISettings settings;

		public LibraryDao( ILibraryFileSystemDao libraryFileSystemDao, IFileSystemAccessService fileSystemAccessService, ISettings settings )
		{
			this.libraryFileSystemDao = libraryFileSystemDao;
			this.fileSystemAccessService = fileSystemAccessService;
			this.settings = settings;
		}

		/// <summary>
		/// Name and LibraryId are required attributes, while ParentLibraryId, Localization, Type
		/// and the Description element are optional; a missing Description becomes an empty string.
		/// </summary>
		public LibraryDco DeserializeLibraryData( System.Xml.Linq.XDocument serializedLibraryDco )
		{
			try
			{
				var rootElement = serializedLibraryDco.Root;
				var name = rootElement.RequiredAttribute("Name");
				var libraryId = rootElement.RequiredAttribute("LibraryId");
				var parentLibraryId = rootElement.OptionalAttribute( "ParentLibraryId" );
				var localization = rootElement.OptionalAttribute( "Localization" );
				var description = rootElement.Element( "Description" ).IfNotNull( element => element.Value ) ?? string.Empty;

				LibraryType libraryType;
				// A missing Type attribute defaults to the text "Public", and text that is not a
				// LibraryType name also falls back to Public.
				if( !Enum.TryParse( rootElement.OptionalAttribute( "Type", LibraryType.Public.ToString() ), out libraryType ) )
				{
					libraryType = LibraryType.Public;
				}

				var result = new LibraryDco( libraryType, Identifier.Parse( libraryId ), name )
				{
					Description = description,
				};

				var dependenciesElement = rootElement.Element( "Dependencies" );
				var dependentUponLibraryIds = Enumerable.Empty<Identifier>();
				if( dependenciesElement != null )
				{
					// Select is deferred, so these identifiers are parsed only when
					// DependentUponLibraryIds is enumerated, not inside this try block.
					dependentUponLibraryIds = dependenciesElement.Elements( "Library" ).Select( element => Identifier.Parse( element.RequiredAttribute( "LibraryId" ) ) );
				}
				// The parent library is folded into the dependencies. For example, Dependencies
				// listing A with ParentLibraryId B yields A, B, and if B is already listed, Union
				// keeps one copy. Localization is read only when a parent is present.
				if( parentLibraryId.IsNotEmpty() )
				{
					var parentLibraryIdentifier = Identifier.Parse( parentLibraryId );

					dependentUponLibraryIds = dependentUponLibraryIds.Union( new[] { parentLibraryIdentifier } ).Distinct();

					result.ParentLibraryId = parentLibraryIdentifier;
					result.LocalizationCountryCode = localization;
				}
				result.DependentUponLibraryIds = dependentUponLibraryIds;

				return result;
			}
			catch( Exception exception )
			{
				// The library name is wanted only for the log message, so it is read through
				// ExceptionLogger.Try, and the bare throw then rethrows the original exception
				// with its stack trace.
				var parameterString = ExceptionLogger.Try( () => serializedLibraryDco.Element( "Library" ).RequiredAttribute( "Name" ) );
				ExceptionLogger.LogException( exception, "deserializing library [{0}]", parameterString );
				// re-throw exception
				throw;
			}
		}

		/// <summary>
		/// Produces the layout that DeserializeLibraryData reads. Type is written as the enum name,
		/// which Enum.TryParse accepts on read, and Description is wrapped in CDATA.
		/// </summary>
		public System.Xml.Linq.XDocument SerializeLibraryData( LibraryDco libraryDco )
		{
			var libraryElement = new System.Xml.Linq.XElement( "Library",
				new System.Xml.Linq.XAttribute( "Name", libraryDco.Name ),
				new System.Xml.Linq.XAttribute( "LibraryId", libraryDco.Id ),
				new System.Xml.Linq.XAttribute( "Type", libraryDco.LibraryType ),
				new System.Xml.Linq.XElement( "Description", new System.Xml.Linq.XCData( libraryDco.Description ?? string.Empty ) ) );

			// SetAttributeValue with a null value adds no attribute, so a null
			// LocalizationCountryCode leaves out Localization.
			if( libraryDco.ParentLibraryId != null )
			{
				libraryElement.SetAttributeValue( "ParentLibraryId", libraryDco.ParentLibraryId );
				libraryElement.SetAttributeValue( "Localization", libraryDco.LocalizationCountryCode );
			}

			// The Dependencies element is written only when there are ids. Because deserializing
			// merges the parent id into the dependencies, a read followed by a write also lists
			// the parent under Dependencies.
			if( libraryDco.DependentUponLibraryIds.IsNotEmpty() )
			{
				var dependenciesElement = new System.Xml.Linq.XElement( "Dependencies" );
				libraryElement.Add( dependenciesElement );
				foreach( var dependentUponModelId in libraryDco.DependentUponLibraryIds )
				{
					dependenciesElement.Add( new System.Xml.Linq.XElement( "Library", new System.Xml.Linq.XAttribute( "LibraryId", dependentUponModelId ) ) );
				}
			}

			return new System.Xml.Linq.XDocument( libraryElement );
		}

		/// <summary>
		/// Implementation descriptors are added only for implementation projects. The attached and
		/// referenced ids are merged into the list that CreateLibraryDcos filters against.
		/// </summary>
		public IEnumerable<LibraryDco> RetrieveLibraryData( ProjectDco projectDco )
		{
			try
			{
				var libraryDirectories = libraryFileSystemDao.FindLibraries( projectDco );
				var implementationDirectories = Enumerable.Empty<FileDetailDco>();
				if( projectDco.ProjectType == ProjectType.Implementation )
				{
					implementationDirectories = libraryFileSystemDao.FindImplementationLibraries( projectDco );
				}

				// merge all referenced library ids of a project including the attached library ids
				var referencedLibraryIds = projectDco.AttachedLibraryIds.Union( projectDco.ReferencedLibraryIds ).ToList();

				return CreateLibraryDcos( referencedLibraryIds, libraryDirectories.Union( implementationDirectories ) );
			}
			catch( Exception exception )
			{
				var parameterString = ExceptionLogger.Try( () => projectDco.Name );
				ExceptionLogger.LogException( exception, "retrieving library for project [{0}]", parameterString );
				// re-throw exception
				throw;
			}
		}

		public IEnumerable<EditableComponentDco> RetrieveModels( ProjectDco projectDco, LibraryDco libraryDco )
		{
			try
			{
				var path = libraryFileSystemDao.GetLibraryPath( projectDco, libraryDco );

				// GetModels runs for each of the sixteen model types as these arguments are
				// evaluated. Union then yields the models in this type order and drops items that
				// compare equal. A new model type needs another nested Union level.
				return Enumerable.Union(
					Enumerable.Union(
					Enumerable.Union(
					Enumerable.Union(
					Enumerable.Union(
					Enumerable.Union(
					Enumerable.Union(
					Enumerable.Union(
					Enumerable.Union(
					Enumerable.Union(
					Enumerable.Union(
					Enumerable.Union(
					Enumerable.Union(
					Enumerable.Union(
					Enumerable.Union(
						GetModels( ModelType.Process,                   projectDco, libraryDco, path ),
						GetModels( ModelType.Entity,                    projectDco, libraryDco, path ) ),
						GetModels( ModelType.QueryService,              projectDco, libraryDco, path ) ),
						GetModels( ModelType.SoapServiceProcess,        projectDco, libraryDco, path ) ),
						GetModels( ModelType.GrpcServiceProcess,        projectDco, libraryDco, path ) ),
						GetModels( ModelType.ViewElement,               projectDco, libraryDco, path ) ),
						GetModels( ModelType.View,                      projectDco, libraryDco, path ) ),
						GetModels( ModelType.ViewElementPack,           projectDco, libraryDco, path ) ),
						GetModels( ModelType.Locale,                    projectDco, libraryDco, path ) ),
						GetModels( ModelType.ChangeLog,                 projectDco, libraryDco, path ) ),
						GetModels( ModelType.ViewElementCompatibility,  projectDco, libraryDco, path ) ),
						GetModels( ModelType.ExternalReference,         projectDco, libraryDco, path ) ),
						GetModels( ModelType.ExternalProcess,           projectDco, libraryDco, path ) ),
						GetModels( ModelType.RestServiceProcess,        projectDco, libraryDco, path ) ),
						GetModels( ModelType.DataTransfer,              projectDco, libraryDco, path ) ),
						GetModels( ModelType.RestServiceReference,      projectDco, libraryDco, path ) );
			}
			catch( Exception exception )
			{
				var parameterString = ExceptionLogger.Try( () => libraryDco.Name );
				ExceptionLogger.LogException( exception, "retrieving models for library [{0}]", parameterString );
				// re-throw exception
				throw;
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private IEnumerable<EditableComponentDco> GetModels( ModelType modelType, ProjectDco projectDco, LibraryDco libraryDco, string path )
		{
            // The factory is resolved from the service locator on every call, and the file
            // extension comes from settings for each model type.
            return ServiceFactory.Current.GetSingleton<IModelDefinitionDaoFactory>().Create( modelType ).LoadModelDefinitions( projectDco, libraryDco, path, settings.GetFileExtensionForModel( modelType ) );
		}

		/// <summary>
		/// Directory entries are walked depth-first through their ChildItems. A file entry's Name
		/// is used as the path to read, and a file that is not well-formed XML throws from
		/// XDocument.Parse.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private IEnumerable<LibraryDco> CreateLibraryDcos( List<Identifier> referencedLibraryIds, IEnumerable<FileDetailDco> libraryDcos )
		{
			var result = new List<LibraryDco>();
			foreach( var libraryDcoDirectory in libraryDcos )
			{
				if( libraryDcoDirectory.IsDirectory )
				{
					// recursive read for libraries within this directory
					result.AddRange( CreateLibraryDcos( referencedLibraryIds, libraryDcoDirectory.ChildItems ) );
					continue;
				}
				var serializedLibraryModelFile = System.Xml.Linq.XDocument.Parse( fileSystemAccessService.ReadAllText( libraryDcoDirectory.Name ) );

				// A library is kept if its own id is referenced, if it has Implementation type, or
				// if its parent is referenced. For example, with L1 referenced, a localized
				// library whose parent is L1 is kept even though its own id is not listed.
				var libraryDco = DeserializeLibraryData( serializedLibraryModelFile );

				// only use this library if it or its parent is referenced by the project, or if it is an automatic library
				if( referencedLibraryIds.Contains( libraryDco.Id ) || libraryDco.LibraryType == LibraryType.Implementation || ( libraryDco.ParentLibraryId != null && referencedLibraryIds.Contains( libraryDco.ParentLibraryId ) ) )
				{
					result.Add( libraryDco );
				}
			}

			return result;
		}
	}
}
