/*
 * Reads and writes project configuration files as XML and maps them to and from ProjectDco
 * objects. LoadProject opens one file through the file-system service and passes the parsed
 * document to DeserializeProjectData. LoadProjects walks the file tree returned by the project
 * file-system DAO, recursing into directories and deserializing each file. SerializeProjectData
 * builds a Project root element with attributes and child elements in a fixed order, handing the
 * identity-token and environment sections to injected DAOs. Deserializing returns null when the
 * Location element names no configured project location, and the four interface methods log any
 * exception with context before rethrowing it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;

namespace Renravel.Dal
{
	/// <summary>
	/// Holds no mutable state of its own: every field is readonly and set once in the constructor.
	/// </summary>
	public class ProjectDao : IProjectDao
	{
		#region Depenency

		private readonly IDeploymentEnvironmentDao m_deploymentEnvironmentDao;
		private readonly IFileSystemAccessService m_fileSystemAccessService;
		/// <summary>
		/// Reads and writes the authentication part of the ResourceSettings element.
		/// </summary>
		private readonly IIdentityTokenDao m_identityTokenDao;
		private readonly IProjectFileSystemDao m_projectFileSystemDao;
		/// <summary>
		/// Supplies ProjectLocations, which resolve the stored location name on read; display
		/// defaults are taken from ServiceFactory instead.
		/// </summary>
		private readonly ISettings m_settings;

		#endregion

		#region Constructors

		public ProjectDao(IProjectFileSystemDao projectFileSystemDao, IFileSystemAccessService fileSystemAccessService,
			ISettings settings, IDeploymentEnvironmentDao deploymentEnvironmentDao, IIdentityTokenDao identityTokenDao)
		{
			m_projectFileSystemDao = projectFileSystemDao;
			m_fileSystemAccessService = fileSystemAccessService;
			m_settings = settings;
			m_deploymentEnvironmentDao = deploymentEnvironmentDao;
			m_identityTokenDao = identityTokenDao;
		}

		#endregion

		#region Implementation of IProjectDao

		/// <summary>
		/// Load the project configuration (.gpr) file.
		/// </summary>
		/// <param name="projectConfigFilePath">Full path to the project configuration (.gpr) file.</param>
		/// <returns>ProjectDco object with the information loaded from the file.</returns>
		public ProjectDco LoadProject(string projectConfigFilePath)
		{
			// The outer handler logs every failure, including the FileNotFoundException below, and
			// rethrows it unchanged.
			try
			{
				if (!m_fileSystemAccessService.FileExists(projectConfigFilePath))
				{
					// Thrown outside the inner try, so callers receive it as FileNotFoundException
					// rather than wrapped in FileLoadException.
					throw new FileNotFoundException("The file name " + projectConfigFilePath + " was not found.");
				}

				// Any failure while opening, parsing or deserializing is wrapped in a
				// FileLoadException carrying the path, which the outer handler then logs.
				try
				{
					using (Stream projectDefinitionStream = m_fileSystemAccessService.OpenRead(projectConfigFilePath))
					{
						Guard.Null(projectDefinitionStream, "Cannot read " + projectConfigFilePath);

						// The stream is disposed by the using block after deserializing; a file
						// whose location is unknown yields null here, so LoadProject can return
						// null.
						XDocument serializedProjectDco = XDocument.Load(projectDefinitionStream);
						return DeserializeProjectData(serializedProjectDco);
					}
				}
				catch (Exception ex)
				{
					throw new FileLoadException("Failed to load " + projectConfigFilePath, ex);
				}
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "loading project from file [{0}]", projectConfigFilePath);
				throw;
			}
		}

		/// <summary>
		/// Serialize the project dco.
		/// </summary>
		/// <param name="projectDco">The dco to serialize.</param>
		/// <returns>ProjectDco in project file format.</returns>
		public XDocument SerializeProjectData(ProjectDco projectDco)
		{
			try
			{
				Guard.NullArgument(projectDco);

				// DeserializeProjectData reads Name, Group and ProjectId back as required
				// attributes and ProjectType as optional, defaulting to Library.
				XElement project = new XElement("Project",
					new XAttribute("ProjectType", projectDco.ProjectType),
					new XAttribute("Name", projectDco.Name),
					new XAttribute("ProjectId", projectDco.Id),
					new XAttribute("Group", projectDco.Group));

				// A null description is written as an empty CDATA block, so the Description
				// element that deserializing requires always exists.
				project.Add(new XElement("Description", new XCData(projectDco.Description ?? string.Empty)));
				// Only the location name is stored; reading resolves it against the configured
				// project locations by exact name.
				project.Add(new XElement("Location", projectDco.LocationDco.Name));

				// add database
				project.Add(new XElement("EnableDatabase") { Value = Convert.ToString(projectDco.IsDatabaseEnabled) });

				// The order of these calls sets the order of child elements in the written file.
				AddRenravelVersion(projectDco, project);
				AddReferencedLibraries(projectDco, project);
				AddAttachedLibraries(projectDco, project);
				AddImplementationLibrary(projectDco, project);
				AddResourceSettings(projectDco, project);
				AddEnvironments(projectDco, project);
				AddProjectLicense(projectDco, project);
				AddProjectEncryption(projectDco, project);

				// Written as the text of the boolean; when the element is missing, reading
				// defaults it to true.
				project.Add(new XElement("EnableViewElementLevelSecurity") { Value = Convert.ToString(projectDco.IsViewElementLevelSecurityEnabled) });

				// The attribute is written only when false, because a missing attribute reads back
				// as true.
				if (!projectDco.SupportsExternalServices)
				{
					project.Add(new XAttribute("SupportsExternalServices", projectDco.SupportsExternalServices));
				}

				return new XDocument(project);
			}
			catch (Exception ex)
			{
				// projectDco may be the null argument that failed the guard, so the name is read
				// through ExceptionLogger.Try rather than directly.
				string projectName = ExceptionLogger.Try(() => projectDco.Name);
				ExceptionLogger.LogException(ex, "serializing data for project [{0}]", projectName);
				throw;
			}
		}

		/// <summary>
		/// Deserialize the project data into a project dco.
		/// </summary>
		/// <param name="serializedProjectDco">The serialized project data.</param>
		/// <returns>A deserialized project dco.</returns>
		public ProjectDco DeserializeProjectData(XDocument serializedProjectDco)
		{
			try
			{
				XElement project = serializedProjectDco.Element("Project");

				string locationName = project.RequiredElement("Location").Value;
				// Takes the first location whose name matches exactly; for example, a file naming
				// a location "Shared" with no configured location of that name leaves location
				// null and the method returns null.
				LocationSettings location = m_settings.ProjectLocations.FirstOrDefault(l => l.Name == locationName);

				if (location != null)
				{
					ProjectType projectType = project.OptionalAttribute("ProjectType", Convert.ToString(ProjectType.Library)).ToEnum<ProjectType>();
					string name = project.RequiredAttribute("Name");
					string group = project.RequiredAttribute("Group");
					string projectId = project.RequiredAttribute("ProjectId");

					// ProjectId is parsed into an Identifier here, so a malformed id fails inside
					// this try and is logged.
					var projectDco = new ProjectDco(projectType, Identifier.Parse(projectId), name, group)
					{
						Description = project.RequiredElement("Description").Value,
						AttachedLibraryIds = GetAttachedLibraryIds(projectType, project),
						LocationDco = LocationDco.FromLocationSettings(location),
						ReferencedLibraryIds = GetReferencedLibraryIds(project),
						ImplementationLibraryId = GetImplementationLibraryId(projectType, project),
						IsDatabaseEnabled = project.OptionalElement("EnableDatabase", true),
						IsViewElementLevelSecurityEnabled = project.OptionalElement("EnableViewElementLevelSecurity", true),
						SupportsExternalServices = project.OptionalAttribute("SupportsExternalServices", true),
						RenravelVersion = project.OptionalElement<string>("RenravelVersion", null)
					};

					// These run after the object initializer because DeserializeProjectEncryption
					// checks the ProjectType already set on projectDco.
					DeserializeResourceSettings(project, projectDco);
					DeserializeEnvironments(project, projectDco);
					DeserializeProjectLicenseContent(project, projectDco);
					DeserializeProjectEncryption(project, projectDco);

					return projectDco;
				}

				return null;
			}
			catch (Exception ex)
			{
				// Reading the name can fail for the same reasons as the deserializing itself, so
				// it goes through ExceptionLogger.Try.
				string projectName = ExceptionLogger.Try(() => serializedProjectDco.Element("Project").RequiredAttribute("Name"));
				ExceptionLogger.LogException(ex, "deserializing data for project [{0}]", projectName);
				throw;
			}
		}

		/// <summary>
		/// Lists the projects found in the location.
		/// </summary>
		/// <returns>A list of projects.</returns>
		public IEnumerable<ProjectDco> LoadProjects()
		{
			try
			{
				// LoadProjectDcos fills a list before returning, so any parse or deserializing
				// error surfaces inside this try and is logged.
				return LoadProjectDcos(m_projectFileSystemDao.FindProjects());
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "loading projects");
				throw;
			}
		}

		#endregion

		/// <summary>
		/// When IsNotEmpty is false no element is written, and reading then sets RenravelVersion to
		/// null.
		/// </summary>
		private void AddRenravelVersion(ProjectDco projectDco, XElement projectElement)
		{
			if (projectDco.RenravelVersion.IsNotEmpty())
			{
				projectElement.Add(new XElement("RenravelVersion", projectDco.RenravelVersion));
			}
		}

		/// <summary>
		/// Writes the implementation library id as a LibraryId attribute on its own element.
		/// </summary>
		private void AddImplementationLibrary(ProjectDco projectDco, XElement projectElement)
		{
			// Only implementation projects get an ImplementationLibrary element.
			// GetImplementationLibraryId requires this element for them and ignores it for
			// any other type.
			if (projectDco.ProjectType == ProjectType.Implementation)
			{
				var libraryElement = new XElement("ImplementationLibrary");

				var libraryIdAttribute = new XAttribute("LibraryId", projectDco.ImplementationLibraryId);
				libraryElement.Add(libraryIdAttribute);

				projectElement.Add(libraryElement);
			}
		}

		/// <summary>
		/// ResourceSettings and DisplaySettings are always written, even when every display value
		/// is empty.
		/// </summary>
		private void AddResourceSettings(ProjectDco projectDco, XElement projectElement)
		{
			var resourceSettingsElement = new XElement("ResourceSettings");
			projectElement.Add(resourceSettingsElement);

			AddDisplaySettings(projectDco, resourceSettingsElement);
			AddAuthenticationSettings(projectDco, resourceSettingsElement);
		}

		/// <summary>
		/// The element is omitted when there are no attached ids; only Library projects read it
		/// back.
		/// </summary>
		private void AddAttachedLibraries(ProjectDco projectDco, XElement projectElement)
		{
			if (projectDco.AttachedLibraryIds.IsNotEmpty())
			{
				var attachedLibrariesElement = new XElement("AttachedLibraries");
				projectElement.Add(attachedLibrariesElement);

				foreach (Identifier dependentLibraryId in projectDco.AttachedLibraryIds)
				{
					attachedLibrariesElement.Add(new XElement("Library", new XAttribute("LibraryId", dependentLibraryId)));
				}
			}
		}

		/// <summary>
		/// Unlike attached libraries, this element is written even when the list is empty.
		/// </summary>
		private void AddReferencedLibraries(ProjectDco projectDco, XElement projectElement)
		{
			var referencedLibrariesElement = new XElement("ReferencedLibraries");
			projectElement.Add(referencedLibrariesElement);

			foreach (Identifier libraryReferenceId in projectDco.ReferencedLibraryIds)
			{
				referencedLibrariesElement.Add(new XElement("Library", new XAttribute("LibraryId", libraryReferenceId)));
			}
		}

		/// <summary>
		/// Returns an empty sequence for any type other than Library; an Implementation project
		/// keeps no attached ids even if the file lists some.
		/// </summary>
		private IEnumerable<Identifier> GetAttachedLibraryIds(ProjectType projectType, XElement project)
		{
			IEnumerable<Identifier> attachedLibraries = Enumerable.Empty<Identifier>();

			if (projectType == ProjectType.Library)
			{
				var attachedProjects = project.Element("AttachedLibraries");

				if (attachedProjects != null)
				{
					// Select is deferred, so a bad LibraryId throws when the caller enumerates the
					// sequence, not during DeserializeProjectData.
					attachedLibraries = attachedProjects.Elements("Library")
						.Select(element => Identifier.Parse(element.RequiredAttribute("LibraryId")));
				}
			}

			return attachedLibraries;
		}

		/// <summary>
		/// Flattens the file tree depth-first into one list, so projects found in nested
		/// directories appear alongside top-level ones.
		/// </summary>
		private IEnumerable<ProjectDco> LoadProjectDcos(IEnumerable<FileDetailDco> serializedProjectDcos)
		{
			var loadedProjects = new List<ProjectDco>();

			foreach (FileDetailDco serializedProjectDco in serializedProjectDcos)
			{
				if (serializedProjectDco.IsDirectory)
				{
					loadedProjects.AddRange(LoadProjectDcos(serializedProjectDco.ChildItems));	// recurse
				}
				else
				{
					// .gpr file
					XDocument projectDocument = XDocument.Parse(m_fileSystemAccessService.ReadAllText(serializedProjectDco.Name));
					// The entry's Name is used as the path to read; projects whose location is not
					// configured come back null and are skipped.
					ProjectDco projectDco = DeserializeProjectData(projectDocument);

					if (projectDco != null)
					{
						loadedProjects.Add(projectDco);
					}
				}
			}

			return loadedProjects;
		}

		/// <summary>
		/// Without a ResourceSettings element, neither the identity token nor the display
		/// properties are set from the file.
		/// </summary>
		private void DeserializeResourceSettings(XElement project, ProjectDco projectDco)
		{
			XElement resourceSettings = project.Element("ResourceSettings");

			if (resourceSettings != null)
			{
				DeserializeDisplaySettings(resourceSettings, projectDco);
				DeserializeAuthenticationSettings(resourceSettings, projectDco);
			}
		}

		private void DeserializeAuthenticationSettings(XElement resourceSettings, ProjectDco projectDco)
		{
			// The identity-token DAO reads the whole ResourceSettings element, so its format is
			// decided there.
			projectDco.IdentityTokenDco = m_identityTokenDao.Deserialize(resourceSettings);
		}

		private void DeserializeDisplaySettings(XElement resourceSettings, ProjectDco projectDco)
		{
			XElement displaySettings = resourceSettings.Element("DisplaySettings");

			if (displaySettings != null)
			{
				// Defaults come from the ServiceFactory singleton, not from the injected
				// m_settings.
				ISettings settings = ServiceFactory.Current.GetSingleton<ISettings>();

				// Each missing child takes the configured default; for example, a file without
				// DefaultLocale gets settings.DefaultViewLocale.
				projectDco.DefaultTheme = displaySettings.OptionalElement("DefaultTheme", settings.DefaultViewTheme);
				projectDco.PrintTheme = displaySettings.OptionalElement("PrintTheme", settings.DefaultPrintTheme);
				projectDco.DefaultContentPath = displaySettings.OptionalElement("DefaultContentPath", settings.DefaultViewContentBasePath);
				projectDco.DefaultLocale = displaySettings.OptionalElement("DefaultLocale", settings.DefaultViewLocale);
				projectDco.DefaultSpinner = displaySettings.OptionalElement("DefaultSpinner", settings.DefaultViewSpinner);
				projectDco.DefaultViewSize = displaySettings.OptionalElement("DefaultViewSize", settings.DefaultViewSize);
			}
		}

		private void AddDisplaySettings(ProjectDco projectDco, XElement resourceSettingsElement)
		{
			var displaySettingsElement = new XElement("DisplaySettings");
			resourceSettingsElement.Add(displaySettingsElement);

			// Only non-empty values are written, so an empty value comes back on read as the
			// configured default rather than empty.
			if (projectDco.DefaultTheme.IsNotEmpty())
			{
				var defaultThemeElement = new XElement("DefaultTheme", projectDco.DefaultTheme);
				displaySettingsElement.Add(defaultThemeElement);
			}

			if (projectDco.DefaultSpinner.IsNotEmpty())
			{
				var defaultSpinnerElement = new XElement("DefaultSpinner", projectDco.DefaultSpinner);
				displaySettingsElement.Add(defaultSpinnerElement);
			}

			if (projectDco.DefaultContentPath.IsNotEmpty())
			{
				var defaultContentPathElement = new XElement("DefaultContentPath", projectDco.DefaultContentPath);
				displaySettingsElement.Add(defaultContentPathElement);
			}

			if (projectDco.DefaultLocale.IsNotEmpty())
			{
				var defaultLocaleElement = new XElement("DefaultLocale", projectDco.DefaultLocale);
				displaySettingsElement.Add(defaultLocaleElement);
			}

			if (projectDco.PrintTheme.IsNotEmpty())
			{
				var printThemeElement = new XElement("PrintTheme", projectDco.PrintTheme);
				displaySettingsElement.Add(printThemeElement);
			}

			if (projectDco.DefaultViewSize.IsNotEmpty())
			{
				var viewSizeElement = new XElement("DefaultViewSize", projectDco.DefaultViewSize);
				displaySettingsElement.Add(viewSizeElement);
			}
		}

		private void AddAuthenticationSettings(ProjectDco projectDco, XElement resourceSettingsElement)
		{
			// The identity-token DAO adds its content under ResourceSettings beside
			// DisplaySettings.
			m_identityTokenDao.Serialize(projectDco.IdentityTokenDco, resourceSettingsElement);
		}

		private void DeserializeEnvironments(XElement project, ProjectDco projectDco)
		{
			// MarkEnvironmentAsShared is passed as a callback; which environments it is applied to
			// is decided by the environment DAO.
			projectDco.Environments = m_deploymentEnvironmentDao.DeserializeEnvironments(project, MarkEnvironmentAsShared);
		}

		private void MarkEnvironmentAsShared(DeploymentEnvironment environment)
		{
			environment.IsShared = true;
		}

		private void AddEnvironments(ProjectDco projectDco, XElement projectElement)
		{
			// With no environments nothing is written, and the environment DAO alone decides what
			// reading such a file returns.
			if (projectDco.Environments.IsNotEmpty())
			{
				m_deploymentEnvironmentDao.SerializeEnvironments(projectDco.Environments, projectElement);
			}
		}

		private void AddProjectLicense(ProjectDco projectDco, XElement projectElement)
		{
			// Looking up an existing element means a second call replaces its content instead of
			// adding a duplicate.
			XElement projectLicenseElement = projectElement.Element("ProjectLicense");

			if (projectDco.ProjectLicenseContent.IsNotEmpty())
			{
				if (projectLicenseElement == null)
				{
					projectLicenseElement = new XElement("ProjectLicense");
					projectElement.Add(projectLicenseElement);
				}

				// ReplaceNodes leaves a single CDATA child holding the content, and LastUpdate
				// holds the timestamp as a number.
				projectLicenseElement.ReplaceNodes(new XCData(projectDco.ProjectLicenseContent));
				projectLicenseElement.SetAttributeValue("LastUpdate", projectDco.ProjectLicenseContentTimestamp);
			}
			else if (projectLicenseElement != null)
			{
				projectLicenseElement.Remove();
			}
		}

		private void DeserializeProjectLicenseContent(XElement project, ProjectDco projectDco)
		{
			XElement projectLicenseElement = project.Element("ProjectLicense");

			if (projectLicenseElement != null)
			{
				projectDco.ProjectLicenseContent = projectLicenseElement.Value;

				string timestamp = projectLicenseElement.OptionalAttribute("LastUpdate");
				// LastUpdate is parsed as ticks; a missing or empty value gives
				// DateTime.MinValue.Ticks, which is 0, and a non-numeric value makes long.Parse
				// throw.
				projectDco.ProjectLicenseContentTimestamp = timestamp.IsNotEmpty() ? long.Parse(timestamp) : DateTime.MinValue.Ticks;
			}
		}

		private Identifier GetImplementationLibraryId(ProjectType projectType, XElement project)
		{
			Identifier implementationLibraryId = null;

			if (projectType == ProjectType.Implementation)
			{
				// Implementation projects must carry this element and its LibraryId, otherwise
				// deserializing fails; other types leave the id null.
				XElement projectImplementationLibrary = project.RequiredElement("ImplementationLibrary");
				implementationLibraryId = Identifier.Parse(projectImplementationLibrary.RequiredAttribute("LibraryId"));
			}

			return implementationLibraryId;
		}

		/// <summary>
		/// Missing ReferencedLibraries gives an empty sequence; like attached ids, parsing is
		/// deferred until enumeration.
		/// </summary>
		private IEnumerable<Identifier> GetReferencedLibraryIds(XElement project)
		{
			IEnumerable<Identifier> referencedLibraries = Enumerable.Empty<Identifier>();

			// referenced libraries
			XElement referencedLibrariesElement = project.Element("ReferencedLibraries");

			if (referencedLibrariesElement != null)
			{
				referencedLibraries = referencedLibrariesElement.Elements("Library")
					.Select(element => Identifier.Parse(element.RequiredAttribute("LibraryId")));
			}

			return referencedLibraries;
		}

		private void AddProjectEncryption(ProjectDco projectDco, XElement projectElement)
		{
			XElement projectEncryptionElement = projectElement.Element("EncryptionSettings");

			// An empty key removes any EncryptionSettings element; otherwise its children are
			// replaced by one EncryptionKey in CDATA.
			if (projectDco.ProjectEncryptionKey.IsNotEmpty())
			{
				if (projectEncryptionElement == null)
				{
					projectEncryptionElement = new XElement("EncryptionSettings");
					projectElement.Add(projectEncryptionElement);
				}

				var encryptionKey = new XElement("EncryptionKey", new XCData(projectDco.ProjectEncryptionKey));
				projectEncryptionElement.ReplaceNodes(encryptionKey);
			}
			else if (projectEncryptionElement != null)
			{
				projectEncryptionElement.Remove();
			}
		}

		private void DeserializeProjectEncryption(XElement project, ProjectDco projectDco)
		{
			// Only implementation projects read the encryption key back. Other project types keep their
			// default key even if the file has EncryptionSettings.
			if (projectDco.ProjectType == ProjectType.Implementation)
			{
				XElement projectEncryptionElement = project.Element("EncryptionSettings");

				if (projectEncryptionElement != null)
				{
					// The ?? turns a null result into an empty key, so an EncryptionSettings
					// element with no EncryptionKey yields an empty string.
					projectDco.ProjectEncryptionKey = projectEncryptionElement.Element("EncryptionKey")
						.IfNotNull(element => element.Value, null) ?? string.Empty;
				}
			}
		}
	}
}
