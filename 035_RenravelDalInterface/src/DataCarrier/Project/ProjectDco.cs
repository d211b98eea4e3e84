using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;

namespace Renravel.Dal.Interface.DataCarrier.Project
{
    /// <summary>
    /// Carries one project's settings between layers; identity comes from the Identifier passed to
    /// the base, so two instances are equal only through Equals below, not by comparing settings.
    /// </summary>
    public class ProjectDco : IdentifierProvider, ICloneable, INotifyPropertyChanged
    {
        /// <summary>
        /// Never raised by the property setters shown; only OnPropertyChanged fires it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Private Members

        #region Public Properties

        /// <summary>
        /// Project type
        /// </summary>
        public ProjectType ProjectType { get; set; }

        /// <summary>
        /// Name of the project
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Project description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// RenravelVersion
        /// </summary>
        public string RenravelVersion { get; set; }

        /// <summary>
        /// Referenced libraries of the project
        /// </summary>
        public IEnumerable<Identifier> ReferencedLibraryIds { get; set; }

        /// <summary>
        /// Attached libraries of the project
        /// </summary>
        /// <remarks>Attached libraries are included in the compiled dll.
        /// Attached libraries are never visible to project files, not even service types</remarks>
        public IEnumerable<Identifier> AttachedLibraryIds { get; set; }

        /// <summary>
        /// Deployment environments list
        /// </summary>
        public IEnumerable<DeploymentEnvironment> Environments { get; set; }

        /// <summary>
        /// Project license content.
        /// </summary>
        public string ProjectLicenseContent { get; set; }

        /// <summary>
        /// Project license content's modified timestamp
        /// <remarks> The value is zero if ProjectLicenseContent is null or empty.</remarks>
        /// </summary>
        public long ProjectLicenseContentTimestamp { get; set; }

        /// <summary>
        /// Implementation Library Id
        /// </summary>
        public Identifier ImplementationLibraryId { get; set; }

        /// <summary>
        /// Project location
        /// </summary>
        public LocationDco LocationDco { get; set; }

        /// <summary>
        /// Project Group
        /// </summary>
        public string Group { get; private set; }

        /// <summary>
        /// DefaultTheme
        /// </summary>
        public string DefaultTheme { get; set; }

        /// <summary>
        /// PrintTheme
        /// </summary>
        public string PrintTheme { get; set; }

        /// <summary>
        /// DefaultSize
        /// </summary>
        public string DefaultViewSize { get; set; }

        /// <summary>
        /// DefaultLocale
        /// </summary>
        public string DefaultLocale { get; set; }

        /// <summary>
        /// DefaultSpinner
        /// </summary>
        public string DefaultSpinner { get; set; }

        /// <summary>
        /// DefaultContentPath
        /// </summary>
        public string DefaultContentPath { get; set; }

        /// <summary>
        /// Is database enabled
        /// </summary>
        public bool IsDatabaseEnabled { get; set; }

        /// <summary>
        /// The encryption key to use when accessing data for the project
        /// </summary>
        public string ProjectEncryptionKey { get; set; }

        /// <summary>
        /// Are ViewElementSecurity enabled
        /// </summary>
        public bool IsViewElementLevelSecurityEnabled { get; set; }

        /// <summary>
        /// Can external services be used inside
        /// </summary>
        public bool SupportsExternalServices { get; set; }

        /// <summary>
        /// Identity token DCO for the project
        /// </summary>
        public IdentityTokenDco IdentityTokenDco { get; set; }
        #endregion
        #endregion

        #region Constructors

        /// <summary>
        ///  initializes a new instance of the <see cref="ProjectDco"/> class.
        /// </summary>
        /// <param name="projectType">Project type</param>
        /// <param name="projectId">Project id</param>
        /// <param name="name">Project name</param>
        /// <param name="group">Project group</param>
        public ProjectDco(ProjectType projectType, Identifier projectId, string name, string group) : base(projectId)
        {
            // Name and Group have private setters, so after construction only UpdateFrom can
            // change them.
            ProjectType = projectType;
            Name = name;
            Group = group;

            // Collections start empty rather than null, so Clone, UpdateFrom and CloneEnvironments
            // can enumerate them without null checks; assigning null later makes those calls
            // throw.
            AttachedLibraryIds = new List<Identifier>();
            ReferencedLibraryIds = new List<Identifier>();
            // External services are allowed by default; a caller must opt out explicitly.
            SupportsExternalServices = true;
            Environments = new List<DeploymentEnvironment>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Clone the project
        /// </summary>
        /// <returns>Copy of project</returns>
        public object Clone()
        {
            try
            {
                // MemberwiseClone copies scalars and references, and also PropertyChanged, so the
                // clone notifies the same subscribers; LocationDco stays shared with the original.
                var cloned = (ProjectDco)MemberwiseClone();
                // Fresh lists so adding or removing ids on the copy leaves the original untouched;
                // the Identifier objects themselves are still shared.
                cloned.ReferencedLibraryIds = ReferencedLibraryIds.ToList();
                cloned.AttachedLibraryIds = AttachedLibraryIds.ToList();
                // Each environment is cloned, not just the list, so editing an environment on the
                // copy cannot affect this project.
                cloned.Environments = CloneEnvironments(Environments);
                cloned.IdentityTokenDco = IdentityTokenDco == null ? null : IdentityTokenDco.Clone() as IdentityTokenDco;

                return cloned;
            }
            catch (Exception exception)
            {
                // Logged with this project's ToString text, then rethrown unchanged so callers
                // still see the failure.
                ExceptionLogger.LogException(exception, "creating a clone of [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Updates the current project with <see cref="projectDco"/>.
        /// </summary>
        /// <param name="projectDco"></param>
        public void UpdateFrom(ProjectDco projectDco)
        {
            try
            {
                // Every setting except Id, LocationDco and PropertyChanged subscribers is taken
                // over; the project keeps its identity and location. A null projectDco throws here
                // and is logged, then rethrown.
                DefaultContentPath = projectDco.DefaultContentPath;
                DefaultLocale = projectDco.DefaultLocale;
                DefaultTheme = projectDco.DefaultTheme;
                DefaultSpinner = projectDco.DefaultSpinner;
                DefaultViewSize = projectDco.DefaultViewSize;
                Description = projectDco.Description;
                RenravelVersion = projectDco.RenravelVersion;
                // Name and Group are replaced too, so after this call ToString reports the source
                // project's names.
                Group = projectDco.Group;
                ImplementationLibraryId = projectDco.ImplementationLibraryId;
                Name = projectDco.Name;
                PrintTheme = projectDco.PrintTheme;
                ProjectType = projectDco.ProjectType;
                // Copied into new lists so later changes to the source do not leak into this
                // project.
                ReferencedLibraryIds = projectDco.ReferencedLibraryIds.ToList();
                AttachedLibraryIds = projectDco.AttachedLibraryIds.ToList();
                IsDatabaseEnabled = projectDco.IsDatabaseEnabled;
                ProjectEncryptionKey = projectDco.ProjectEncryptionKey;
                IsViewElementLevelSecurityEnabled = projectDco.IsViewElementLevelSecurityEnabled;
                SupportsExternalServices = projectDco.SupportsExternalServices;
                ProjectLicenseContent = projectDco.ProjectLicenseContent;
                ProjectLicenseContentTimestamp = projectDco.ProjectLicenseContentTimestamp;
                Environments = CloneEnvironments(projectDco.Environments);
                // Cloned like in Clone so the two projects never share one token object.
                IdentityTokenDco = projectDco.IdentityTokenDco == null ? null : projectDco.IdentityTokenDco.Clone() as IdentityTokenDco;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "updating project [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Requires same Id and, when the other has a location, an equal location; a null location
        /// on the other side matches any location here, so a.Equals(b) and b.Equals(a) can differ.
        /// </summary>
        public override bool Equals(IIdentifierProvider other)
        {
            // Also rejects null, since null is not a ProjectDco.
            if (!(other is ProjectDco))
                return false;

            var otherProject = other as ProjectDco;

            // ReSharper disable once HeuristicUnreachableCode
            return other != null && other.Id == Id && (otherProject.LocationDco == null || otherProject.LocationDco.Equals(LocationDco));

        }

        public override string ToString()
        {
            // Used in exception log messages above; Id is not included, so two projects with the
            // same type, group and name print alike.
            return string.Format("ProjectType: {0}, Group: {1}, Name: {2}", ProjectType, Group, Name);
        }

        /// <summary>
        /// Invoke the propertychanged event
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so a handler removed on another thread between check and call does
            // not cause a null reference.
            var eventHandler = PropertyChanged;
            eventHandler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Create a new list of deployment environments, cloning each of them
        /// </summary>
        private IEnumerable<DeploymentEnvironment> CloneEnvironments(IEnumerable<DeploymentEnvironment> environments)
        {
            var retVal = new List<DeploymentEnvironment>();
            // Throws if environments is null or contains a null entry.
            foreach (var deploymentEnvironment in environments)
            {
                // An element whose Clone does not return a DeploymentEnvironment becomes a null
                // entry in the list.
                retVal.Add(deploymentEnvironment.Clone() as DeploymentEnvironment);
            }
            return retVal;
        }
        #endregion
    }
}
