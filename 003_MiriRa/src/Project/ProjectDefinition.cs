/*
 * Wraps a persisted ProjectDco record with change-notifying properties and derived project state
 * for the rest of the tool. Most scalar properties read and write straight through ProjectDco,
 * while the library lists, display settings, identity token setting and location are held in
 * fields here. Library-dependent values such as CoreLibrary, UsesAuthorization and
 * UsesBatchProcessing are recomputed from Libraries on every read, so each library setter raises
 * notifications for all of them. Build, test, validation and operating contexts are created on
 * first access, with the variant chosen by ProjectType, and then cached. The path getters hand
 * ProjectDco to FileSystemPathService, and any failure is logged and then rethrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Configuration;
using MiriRa.Entity;
using MiriRa.View;
using MiriRa.Utility;
using MiriRa.Common;

namespace MiriRa.Project
{
    public class ProjectDefinition : IProjectDefinition
    {
        /// <summary>
        /// These five context fields are filled on first access by their properties and never
        /// cleared here, so each instance keeps the first context it created.
        /// </summary>
        private IBuildContext _buildContext;
        private IBuildContext _previewCoreBuildContext;
        private IOperatingContext _context;
        private IBuildContext _testBuildContext;
        private IValidationContext _validationContext;
        /// <summary>
        /// Static and shared by every instance; this class only stores and returns it and never
        /// assigns it itself.
        /// </summary>
        private static IProjectDefinition _current;
        /// <summary>
        /// Backs ImplementationLibrary.
        /// </summary>
        private ILibraryDefinition _standardLibrary;
        private IProjectDisplaySettings _projectDisplaySettings;
        private IEnumerable<ILibraryDefinition> _referencedLibraries;
        private IEnumerable<ILibraryDefinition> _attachedLibraries;
        private ProjectDco _projectDco;
        private long _lastUnitTestCompileTimestamp;
        private long _lastBuildTimestamp;
        private IdentityTokenSetting _identityTokenSetting;
        private LocationDco _locationDco;

        public event PropertyChangedEventHandler PropertyChanged;

        public static IProjectDefinition Current
        {
            get => _current;
            set => _current = value;
        }

        public bool SupportsExternalServices
        {
            get => ProjectDco.SupportsExternalServices;
            // The value is written into ProjectDco rather than a field, so ProjectDco must already
            // be set. Change events fire only when the stored value actually differs.
            set
            {
                if (SupportsExternalServices == value)
                    return;
                ProjectDco.SupportsExternalServices = value;
                OnPropertyChanged(nameof(SupportsExternalServices));
            }
        }

        /// <summary>
        /// Created once on first use. The constructor reaches this through IdentityTokenSetting, so
        /// the context exists by the time construction finishes.
        /// </summary>
        public IOperatingContext Context => _context ??= ProjectContext.Create(this);

        public IBuildContext BuildContext
        {
            get
            {
                // ProjectType is read only at first access. A later ProjectDco with a different
                // type still sees the cached context, even though the ProjectDco setter raises a
                // BuildContext change.
                return _buildContext ??= (ProjectType == ProjectType.Implementation
                    ? new ImplementationProjectBuildContext(this)
                    : new LibraryProjectBuildContext(this));
            }
        }

        public IBuildContext TestBuildContext
        {
            get
            {
                // Uses the same first-access, type-chosen caching as BuildContext, but produces
                // the test variants.
                return _testBuildContext ??= (ProjectType == ProjectType.Implementation
                    ? new ImplementationProjectTestBuildContext(this)
                    : new LibraryProjectTestBuildContext(this));
            }
        }

        /// <summary>
        /// Unlike the other cached contexts, this one does not depend on ProjectType.
        /// </summary>
        public IBuildContext PreviewCoreBuildContext => _previewCoreBuildContext ??= new PreviewCoreBuildContext(this);

        public Identifier Id => ProjectDco.Id;

        public string Name => ProjectDco.Name;

        /// <summary>
        /// The whole formatted string is lowercased, so a mixed-case Name gives an all-lowercase
        /// namespace.
        /// </summary>
        public string ServiceEndpointNamespace => String.Format("http://{0}/VelroLor/", Name).ToLower();

        public string Group => ProjectDco.Group;

        public string RenravelVersion => ProjectDco.RenravelVersion;

        /// <summary>
        /// The standard library for the project.  Each project has a standard entity library (i.e. a library with a set of entities defined in it.)
        /// </summary>
        public ILibraryDefinition ImplementationLibrary
        {
            get => _standardLibrary;
            set
            {
                // Static Equals compares by reference unless the library type overrides Equals, so
                // only a different instance counts as a change.
                if (Equals(_standardLibrary, value))
                    return;
                _standardLibrary = value;

                // Libraries and the library-derived properties are computed, not stored, so
                // listeners learn of their new values only through these events.
                OnPropertyChanged(nameof(Libraries));
                OnPropertyChanged(nameof(CoreLibrary));
                OnPropertyChanged(nameof(AuthorizationLibrary));
                OnPropertyChanged(nameof(UsesAuthorization));
                OnPropertyChanged(nameof(UsesBatchProcessing));
                OnPropertyChanged(nameof(ImplementationLibrary));
            }
        }

        /// <summary>
        /// The core Renravel library.
        /// </summary>
        public ILibraryDefinition CoreLibrary => Libraries.FirstOrDefault(libraryDefinition => libraryDefinition.Name == Settings.Current.CoreLibraryName && libraryDefinition.ParentLibrary == null && libraryDefinition.Dependencies.IsNullOrEmpty());

        /// <summary>
        /// The Renravel authorization library.
        /// </summary>
        public ILibraryDefinition AuthorizationLibrary => Libraries.FirstOrDefault(libraryDefinition => libraryDefinition.Name == "VelroLor.Authorization" && libraryDefinition.ParentLibrary == null);

        /// <summary>
        /// A decription describing the project.  This is used when displaying the project in the UI.
        /// </summary>
        public string Description
        {
            get => ProjectDco.Description;
            set
            {
                // Ordinal comparison means a change in letter case alone counts as a change and
                // raises the event.
                if (String.Equals(Description, value, StringComparison.Ordinal))
                    return;
                ProjectDco.Description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public string ProjectEncryptionKey
        {
            get => ProjectDco.ProjectEncryptionKey;
            set
            {
                // The value is kept only in ProjectDco; this class stores no copy of its own.
                if (String.Equals(ProjectEncryptionKey, value, StringComparison.Ordinal))
                    return;
                ProjectDco.ProjectEncryptionKey = value;
                OnPropertyChanged(nameof(ProjectEncryptionKey));
            }
        }

        public IProjectDisplaySettings DisplaySettings
        {
            get => _projectDisplaySettings;
            // Assigned only in the constructor, from the ProjectDco given at construction time.
            private set
            {
                if (Equals(_projectDisplaySettings, value))
                    return;
                _projectDisplaySettings = value;
                OnPropertyChanged(nameof(DisplaySettings));
            }
        }

        public string ProjectLicenseContent => ProjectDco.ProjectLicenseContent;

        public long ProjectLicenseContentTimestamp => ProjectDco.ProjectLicenseContentTimestamp;

        public ProjectType ProjectType => ProjectDco.ProjectType;

        /// <summary>
        /// Libraries that this project references.  Referenced libraries can /not/ be altered.
        /// </summary>
        public IEnumerable<ILibraryDefinition> ReferencedLibraries
        {
            get => _referencedLibraries;
            set
            {
                // List<T> does not override Equals, so assigning a new list with the same contents
                // still counts as a change.
                if (Equals(ReferencedLibraries, value))
                    return;

                _referencedLibraries = value;
                OnPropertyChanged(nameof(Libraries));
                OnPropertyChanged(nameof(CoreLibrary));
                OnPropertyChanged(nameof(AuthorizationLibrary));
                OnPropertyChanged(nameof(UsesAuthorization));
                OnPropertyChanged(nameof(UsesBatchProcessing));
                OnPropertyChanged(nameof(ReferencedLibraries));
            }
        }

        /// <summary>
        /// Libraries that this project references.  Attached libraries can be altered.  
        /// Attached libraries are developed as part of this product and can only be referenced by the application or implementation layers.
        /// </summary>
        public IEnumerable<ILibraryDefinition> AttachedLibraries
        {
            get => _attachedLibraries;
            set
            {
                if (Equals(AttachedLibraries, value))
                    return;

                _attachedLibraries = value;
                OnPropertyChanged(nameof(Libraries));
                OnPropertyChanged(nameof(CoreLibrary));
                OnPropertyChanged(nameof(AuthorizationLibrary));
                OnPropertyChanged(nameof(UsesAuthorization));
                OnPropertyChanged(nameof(UsesBatchProcessing));
                OnPropertyChanged(nameof(AttachedLibraries));
            }
        }

        public ProjectDco ProjectDco
        {
            get => _projectDco;
            set
            {
                if (Equals(_projectDco, value))
                    return;
                _projectDco = value;

                OnPropertyChanged(nameof(SupportsExternalServices));
                OnPropertyChanged(nameof(Id));
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(ServiceEndpointNamespace));
                OnPropertyChanged(nameof(Group));
                OnPropertyChanged(nameof(RenravelVersion));
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(ProjectEncryptionKey));
                OnPropertyChanged(nameof(ProjectLicenseContent));
                OnPropertyChanged(nameof(ProjectLicenseContentTimestamp));
                OnPropertyChanged(nameof(ProjectType));
                OnPropertyChanged(nameof(BuildContext));
                OnPropertyChanged(nameof(TestBuildContext));
                OnPropertyChanged(nameof(ValidationContext));
                OnPropertyChanged(nameof(DeploymentEnvironments));
                OnPropertyChanged(nameof(IsDatabaseEnabled));
                OnPropertyChanged(nameof(IsViewElementLevelSecurityEnabled));
                OnPropertyChanged(nameof(ProjectDco));
            }
        }

        public IEnumerable<DeploymentEnvironment> DeploymentEnvironments => ProjectDco.Environments;

        /// <summary>
        /// The timestamp for the time that the project was compiled.
        /// </summary>
        public long LastUnitTestCompileTimestamp
        {
            get => _lastUnitTestCompileTimestamp;
            set
            {
                if (_lastUnitTestCompileTimestamp == value)
                    return;
                _lastUnitTestCompileTimestamp = value;
                OnPropertyChanged(nameof(LastUnitTestCompileTimestamp));
            }
        }

        public long LastBuildTimestamp
        {
            get => _lastBuildTimestamp;
            set
            {
                if (_lastBuildTimestamp == value)
                    return;
                _lastBuildTimestamp = value;
                OnPropertyChanged(nameof(LastBuildTimestamp));
            }
        }

        public IdentityTokenSetting IdentityTokenSetting
        {
            get => _identityTokenSetting;
            // Like DisplaySettings, this is set only by the constructor.
            private set
            {
                if (Equals(_identityTokenSetting, value))
                    return;
                _identityTokenSetting = value;
                OnPropertyChanged(nameof(IdentityTokenSetting));
            }
        }


        /// <summary>
        /// All of the libraries that this project uses.
        /// </summary>
        public IEnumerable<ILibraryDefinition> Libraries
        {
            get
            {
                // A new list is built on every read. The order is referenced libraries, then
                // attached libraries, then the implementation library, with null collections
                // skipped.
                var libraries = new List<ILibraryDefinition>();
                if (ReferencedLibraries != null)
                    libraries.AddRange(ReferencedLibraries);
                if (AttachedLibraries != null)
                    libraries.AddRange(AttachedLibraries);
                if (ImplementationLibrary != null)
                    libraries.Add(ImplementationLibrary);

                // Union drops duplicates using default equality, and nulls are filtered only from
                // the localization libraries. For example, referenced [A], attached [B] and
                // implementation C, where C's localization mapping holds D and A, yields A, B, C,
                // D. The result is deferred and is evaluated again on each enumeration.
                return libraries.Union(libraries
                                        .SelectMany(selectedLibrary => selectedLibrary.LocalizationLibraries
                                            .IfNotNull(libraryLocalizationMapping => libraryLocalizationMapping.Values, null))
                                        .Where(library => library != null));
            }
        }

        public LocationDco LocationDco
        {
            get => _locationDco;
            set
            {
                // Only a different instance, as judged by Equals, raises the event.
                if(Equals(_locationDco, value))
                    return;

                _locationDco = value;
                OnPropertyChanged(nameof(LocationDco));
            }
        }

        public bool IsDatabaseEnabled
        {
            get => ProjectDco.IsDatabaseEnabled;
            // Like SupportsExternalServices, this writes through to ProjectDco and notifies only
            // on an actual change.
            set
            {
                if (IsDatabaseEnabled == value)
                    return;
                ProjectDco.IsDatabaseEnabled = value;
                OnPropertyChanged(nameof(IsDatabaseEnabled));
            }
        }

        public bool IsViewElementLevelSecurityEnabled
        {
            get => ProjectDco.IsViewElementLevelSecurityEnabled;
            set
            {
                if (IsViewElementLevelSecurityEnabled == value)
                    return;
                ProjectDco.IsViewElementLevelSecurityEnabled = value;
                OnPropertyChanged(nameof(IsViewElementLevelSecurityEnabled));
            }
        }

        /// <summary>
        /// Returns a bool value indicating whether or not this project uses the Renravel authorization libary.
        /// </summary>
        public bool UsesAuthorization => Libraries.Any(library => library.Name == Settings.Current.AuthorizationLibraryName);

        /// <summary>
        /// Returns a bool value indicating whether or not this project uses the Renravel batch processing libary.
        /// </summary>
        public bool UsesBatchProcessing => Libraries.Any(library => library.Name == Settings.Current.BatchProcessingLibraryName);

        /// <summary>
        /// The validation context for the project.
        /// </summary>
        public IValidationContext ValidationContext => _validationContext ??= ProjectType == ProjectType.Implementation
                                                ? new ImplementationProjectValidationContext(this)
                                                : new LibraryProjectValidationContext(this);

        public ProjectDefinition(ProjectDco projectDco)
        {
            // This must come first, because the steps below read ProjectDco and the
            // IdentityTokenSetting step reaches Context. Events raised here go nowhere, since no
            // handler can be attached yet.
            ProjectDco = projectDco;
            // Starting with empty lists rather than null gives callers of ReferencedLibraries and
            // AttachedLibraries a collection to enumerate.
            ReferencedLibraries = new List<ILibraryDefinition>();
            AttachedLibraries = new List<ILibraryDefinition>();
            DisplaySettings = new ProjectDisplaySettings(projectDco);
            // Reading this.Context here creates and caches the operating context during
            // construction.
            IdentityTokenSetting = new IdentityTokenSetting(projectDco.IdentityTokenDco, this.Context);
        }

        public bool Equals(IIdentifierProvider other)
        {
            // Identity is decided by Id alone, so two instances wrapping different records that
            // share an Id compare equal.
            return other != null && other.Id == Id;
        }

        public string GetLocalPath()
        {
            try
            {
                return FileSystemPathService.Current.GetProjectPath(ProjectDco);
            }
            catch(Exception ex)
            {
                // The project's ToString output fills the placeholder, and the bare throw rethrows
                // the original exception with its stack intact. The path getters below all follow
                // this log-and-rethrow pattern.
                ExceptionLogger.LogException(ex, "getting local path for project [{0}]", this);
                throw;
            }
        }

        public string GetLocalConfigPath()
        {
            try
            {
                return FileSystemPathService.Current.GetProjectConfigPath(ProjectDco);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting local config path for project [{0}]", this);
                throw;
            }
        }

        public string GetLocalUserConfigPath()
        {
            try
            {
                // Like the other path getters, the result depends only on ProjectDco and on how
                // FileSystemPathService resolves it.
                return FileSystemPathService.Current.GetProjectUserConfigPath(ProjectDco);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting local user config path for project [{0}]", this);
                throw;
            }
        }

        public string GetLocalMaskConfigPath()
        {
            try
            {
                return FileSystemPathService.Current.GetProjectMaskConfigPath(ProjectDco);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting local mask config path for project [{0}]", this);
                throw;
            }
        }

        public string GetBuildPath()
        {
            try
            {
                return FileSystemPathService.Current.GetProjectBuildPath(ProjectDco);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting build path for project [{0}]", this);
                throw;
            }
        }

        public string GetTestPath()
        {
            try
            {
                return FileSystemPathService.Current.GetProjectTestPath(ProjectDco);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting test path for project [{0}]", this);
                throw;
            }
        }

        public string GetDatabasePath()
        {
            try
            {
                // The database location is derived from ProjectDco even when IsDatabaseEnabled is
                // false, since nothing here checks that flag.
                return FileSystemPathService.Current.GetProjectDatabasePath(ProjectDco);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting database path for project [{0}]", this);
                throw;
            }
        }

        public string GetPreviewBuildPath()
        {
            try
            {
                return FileSystemPathService.Current.GetProjectPreviewBuildPath(ProjectDco);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting preview root path for project [{0}]", this);
                throw;
            }
        }

        public string GetPreviewViewBuildPath(string previewIdentityToken)
        {
            try
            {
                // The preview identity token is passed through unchanged. The log text here is the
                // same as in GetPreviewBuildPath.
                return FileSystemPathService.Current.GetPreviewViewBuildPath(ProjectDco, previewIdentityToken);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting preview root path for project [{0}]", this);
                throw;
            }
        }

        public IBuildContext RetrievePreviewBuildContext(IViewElementContainerDefinition previewDefinition)
        {
            try
            {
                // Unlike the other contexts, a new preview context is built on every call and is
                // not cached.
                return new PreviewBuildContext(this, previewDefinition);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting the preview build context");
                throw;
            }
        }

        public Collection<string> GetRenravelProvidedQualifiedNames(IOperatingContext context)
        {
            try
            {
                // An ObservableCollection is built but returned as Collection<string>. It holds at
                // most three names, in the order User, SecurityGroup, PropertyChangeDetail, and
                // entities that are not found are left out.
                var renravelProvidedQualifiedNames = new ObservableCollection<string>();

                // Only User is looked up under a replacement namespace. The other two are found by
                // name alone.
                AddNameIfEntityExists(renravelProvidedQualifiedNames, "User", context, GetReplacementEntityNamespaceName(context));
                AddNameIfEntityExists(renravelProvidedQualifiedNames, "SecurityGroup", context);
                AddNameIfEntityExists(renravelProvidedQualifiedNames, "PropertyChangeDetail", context);

                return renravelProvidedQualifiedNames;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting Renravel provided namespaces for project [{0}]", this);
                throw;
            }
        }

        public Collection<string> GetRenravelProvidedQualifiedNames()
        {
            try
            {
                // A failure inside the overload is logged there and logged again here before it
                // propagates.
                return GetRenravelProvidedQualifiedNames(Context);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting Renravel provided namespaces for project [{0}]", this);
                throw;
            }
        }

        public string GetDefaultDebugLogPath()
        {
            try
            {
                // Built from the global build path plus Name and Group, rather than from
                // ProjectDco as the other path getters are.
                return FileSystemPathService.Current.GetDefaultDebugLogPath(Settings.Current.BuildPath, Name, Group);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting default debug log path for project [{0}]", this);
                throw;
            }
        }
        
        public override string ToString()
        {
            // Also used as the project text in this class's exception log messages.
            return String.Format("Name: {0}, Group: {1}, Description: {2}, Id: {3}", Name, Group, Description, Id);
        }

        #region NotifyPropertyChanged Implementation
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a handler removed between the null check
            // and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        private string GetReplacementEntityNamespaceName(IOperatingContext operatingContext)
        {
            // An implementation project outside a preview context uses its own implementation
            // library's name, so ImplementationLibrary must be set in that case. Otherwise the
            // fixed authorization namespace applies when authorization is used, and null applies
            // when it is not.
            if (ProjectType == ProjectType.Implementation && operatingContext is not IPreviewContext)
                return ImplementationLibrary.Name;
            return UsesAuthorization
                ? "VelroLor.Authorization.Common"
                : null;
        }

        private void AddNameIfEntityExists(Collection<string> qualifiedNames, string entityName, IOperatingContext operatingContext, string replacementEntityNamespace = null)
        {
            // When IsEmpty reports no namespace, the lookup is by name only. Otherwise the entity
            // must match both the name and the given namespace.
            var entityDefinition = replacementEntityNamespace.IsEmpty() 
                                        ? EntityDefinitionService.Current.FindByName(entityName, operatingContext) 
                                        : EntityDefinitionService.Current.RetrieveDefinitions(operatingContext).FirstOrDefault(entity =>
                                            entity.Name == entityName && entity.Namespace.Name == replacementEntityNamespace);
            if (entityDefinition == null)
                return;

            // The qualified name always takes its namespace from the replacement entity, not from
            // the entity that was looked up.
            var replacementUser = entityDefinition.FindReplacementEntity(operatingContext);
            // For example, looking up SecurityGroup with no namespace, where the replacement
            // entity lives in namespace N, gives N.SecurityGroup. Looking up User under a
            // namespace gives N and the replacement's normalized name, as N.M.
            var userEntityName = replacementEntityNamespace.IsEmpty() 
                                    ? entityName 
                                    : replacementUser.NormalizedName();
            qualifiedNames.Add(String.Format("{0}.{1}", replacementUser.Namespace.Name, userEntityName));
        }
    }
}
