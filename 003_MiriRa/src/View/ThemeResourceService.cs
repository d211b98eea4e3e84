/*
 * Lists theme names and theme or style resources for the current project, creates resource data
 * carriers, finds resources by id and saves resource content, with every storage call going
 * through the injected DAO. Theme names are the names the DAO reports that also appear,
 * case-insensitively, among the Description values of the "Theme" entity's enumeration entries,
 * plus the common theme name from settings. RetrieveResources expands every such theme name across
 * every library of ProjectDefinition.Current, and FindById and the library-filtered overload
 * search that full set. LastUpdateTimestamp is refreshed on each project-loaded event and after
 * each successful save. Each public method logs failures with context and rethrows them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier;
using MiriRa.Common;
using MiriRa.Configuration;
using MiriRa.Entity;
using MiriRa.Events;
using MiriRa.Project;

using Renravel.Common.Attribute;

namespace MiriRa.View
{
    /// <summary>
    /// Provides methods that allow for 
    /// the manipulation of theme resources in the project.
    /// </summary>
    [AutoLoadedService]
    public class ThemeResourceService : IThemeResourceService, IEditableComponentService
    {
        #region Fields
        /// <summary>
        /// Set once in the constructor; every read and write of resources goes through it.
        /// </summary>
        private readonly IThemeResourceDao themeResourceDao;

        /// <summary>
        /// Holds DateTime.Now.Ticks from the last refresh, and stays 0 until the first project load
        /// or save.
        /// </summary>
        private long lastUpdateTimestamp;
        #endregion

        #region Properties
        public static IThemeResourceService Current
        {
            get
            {
                
                // Resolved from the service factory on each access rather than cached here.
                return ServiceFactory.Current.GetSingleton<IThemeResourceService>();
            }
        }

        /// <summary>
        /// Tick value used for indicating the last time a resource was updated or saved
        /// </summary>		
        public long LastUpdateTimestamp
        {
            get
            {
                
                return lastUpdateTimestamp;
            }
            private set
            {
                
                lastUpdateTimestamp = value;
            }
        }
        #endregion

        #region Constructors
        public ThemeResourceService(IThemeResourceDao themeResourceDao)
        {
            
            this.themeResourceDao = themeResourceDao;
            // The subscription lives as long as the service, so switching projects also changes
            // the timestamp, not only saving.
            ProjectLoadedEvent.SubscribeUsing(data => UpdateTimestamp());
        }
        #endregion

        #region IThemeResourceService Members
        /// <summary>
        /// Retrieves the theme names available for the given project
        /// </summary>		
        public IList<string> RetrieveThemeNamesForProject(IProjectDefinition project)
        {
            try
            {
                Guard.NullArgument(project,"project");
                var themeEntity = EntityDefinitionService.Current.FindMostDerivedEntity("Theme", project.Context);
                // Lowercased Description values of each enumeration entry; this query is lazy, so
                // it is re-enumerated on every Contains call below.
                var themeEntries = themeEntity.EnumerationEntries.SelectMany(
                                                enumerationEntry =>
                                                enumerationEntry.DataValues
                                                .Where(dataValue => dataValue.Key == "Description")
                                                .Select(dataValue => dataValue.Value.ToLower()));

                // Example: the DAO reports "Dark" and "Light" and the descriptions hold only
                // "dark", so "Dark" is kept and "Light" dropped. The common theme name is then
                // added through the collection initializer, and the HashSet (case-sensitive) drops
                // an exact duplicate before the list is built.
                return
                    new HashSet<string>(themeResourceDao.RetrieveThemeNames(project.ProjectDco, project.Libraries.Select(library => library.LibraryDco)).Where(
                                        serverExists => themeEntries.Contains(serverExists.ToLower()))){Settings.Current.CommonThemeName}
                                        .ToList();
            }
            catch (Exception exception)
            {
                // The project argument is only used as a format value here, so this also runs when
                // the guard above rejected a null project.
                ExceptionLogger.LogException(exception,"retrieving theme names for the project [{0}]",project);
                throw;
            }
        }

        public IEnumerable<ThemeResource> RetrieveThemeResources(string themeName)
        {
            try
            {
                // Queries the "resources" category for each library of the current project.
                // SelectMany is lazy, so the DAO calls run when the caller enumerates the result,
                // after this try block has already returned.
                return ProjectDefinition.Current.Libraries.SelectMany(libraryDefinition => themeResourceDao.RetrieveThemeResources(ProjectDefinition.Current.ProjectDco, libraryDefinition.LibraryDco, themeName, "resources").Select(themeResource => new ThemeResource(themeResource, ProjectDefinition.Current)));
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,"retrieving theme [{0}] resources",themeName);
                throw;
            }
        }

        public IEnumerable<ThemeResource> RetrieveStyleResources(string themeName)
        {
            try
            {
                // Same traversal as RetrieveThemeResources(string), but for the "styles" category;
                // these results are not part of RetrieveResources.
                return ProjectDefinition.Current.Libraries.SelectMany(libraryDefinition => themeResourceDao.RetrieveThemeResources(ProjectDefinition.Current.ProjectDco, libraryDefinition.LibraryDco, themeName, "styles").Select(themeResource => new ThemeResource(themeResource, ProjectDefinition.Current)));
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,"retrieving theme [{0}] resources",themeName);
                throw;
            }
        }

        /// <summary>
        /// Retrieves the <see cref="ThemeResource" /> instances from the project for a specific theme and specific library definition
        /// </summary>		
        public IEnumerable<ThemeResource> RetrieveThemeResources(ILibraryDefinition libraryDefinition, string themeName)
        {
            try
            {
                // Delegates with includeCommon false, so only resources of exactly this theme are
                // returned.
                return RetrieveThemeResources(libraryDefinition, themeName, false);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,"retrieving theme [{0}] resources for library [{1}]",themeName, libraryDefinition);
                throw;
            }
        }

        /// <summary>
        /// Creates a <see cref="ThemeResourceDco" /> for the given library and theme
        /// </summary>		
        public ThemeResourceDco CreateThemeResourceDco(IProjectDefinition project, ILibraryDefinition libraryDefinition, string themeName, string resourceFileName)
        {
            try
            {
                Guard.NullArgument(project,"project");
                Guard.NullArgument(libraryDefinition,"libraryDefinition");
                Guard.EmptyArgument(themeName,"themeName");
                // resourceFileName is not checked here; it is passed to the DAO as given.
                return themeResourceDao.CreateResourceDcoFromFileName(project.ProjectDco, libraryDefinition.LibraryDco, themeName, resourceFileName);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,"creating a theme resource from the file [{0}]",resourceFileName);
                throw;
            }
        }

        /// <summary>
        /// Finds the <see cref="ThemeResource" /> instance matching the resource id
        /// </summary>		
        public ThemeResource FindById(Identifier resourceId)
        {
            try
            {
                Guard.NullArgument(resourceId,"resourceId");
                // Linear scan over every resource of every theme; returns null when no id matches.
                return RetrieveResources().FirstOrDefault(resource => resource.Id == resourceId);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,"finding resource with id [{0}]",resourceId);
                throw;
            }
        }

        /// <summary>
        /// Saves the given theme resource
        /// </summary>		
        public void Save(ThemeResource themeResource, Stream contentStream)
        {
            try
            {
                // The timestamp is updated only after the DAO write returns; if the write throws,
                // the timestamp keeps its old value.
                themeResourceDao.Save(themeResource.PersistencePathDetails, contentStream);
                UpdateTimestamp();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,"saving the resource [{0}]",themeResource);
                throw;
            }
        }

        /// <summary>
        /// Retrieves all theme resources for the system
        /// </summary>		
        public IEnumerable<ThemeResource> RetrieveResources()
        {
            try
            {
                // The method group binds to the single-string RetrieveThemeResources overload, so
                // each theme name expands to its "resources" across all libraries.
                return RetrieveThemeNamesForProject(ProjectDefinition.Current).SelectMany(RetrieveThemeResources);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,"retrieving resources");
                throw;
            }
        }

        /// <summary>
        /// Finds a <see cref="MiriRa.Common.IEditableComponent" /> instance matching the given identifier
        /// </summary>
        IEditableComponent IEditableComponentService.FindById(Identifier identifier)
        {
            try
            {
                // Forwards to the public FindById, which returns the matching ThemeResource as the
                // interface type, or null when there is no match.
                return FindById(identifier);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,"finding component by id [{0}]",identifier);
                throw;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Retrieves the <see cref="ThemeResource" /> instances from the project for a specific theme and 
        /// specific library definition
        /// </summary>		
        public IEnumerable<ThemeResource> RetrieveThemeResources(ILibraryDefinition libraryDefinition, string themeName, bool includeCommon)
        {
            try
            {
                Guard.NullArgument(libraryDefinition,"libraryDefinition");
                Guard.EmptyArgument(themeName,"themeName");
                // Materialized into a list so that the All check in the common-theme step sees
                // these entries.
                var themeResources = new List<ThemeResource>(RetrieveResources().Where(resource => resource.LibraryDefinition.Id == libraryDefinition.Id && resource.ThemeName == themeName));
                if (includeCommon)
                    themeResources.AddRange(RetrieveResources().Where(resource => resource.LibraryDefinition.Id == libraryDefinition.Id && resource.ThemeName == "common" && themeResources.All(themeResource => themeResource.Name != resource.Name)));
                return themeResources;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,"retrieving theme [{0}] resources for library [{1}]",themeName,libraryDefinition);
                throw;
            }
        }

        private void UpdateTimestamp()
        {
            // Uses local-time ticks, which are 100-nanosecond units.
            LastUpdateTimestamp = DateTime.Now.Ticks;
        }
        #endregion
    }
}
