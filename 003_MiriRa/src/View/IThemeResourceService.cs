using System.Collections.Generic;
using System.IO;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier;
using MiriRa.Common;
using MiriRa.Project;

namespace MiriRa.View
{
    /// <summary>
    /// Describes the contract for an object which provides access to theme resources used by a user interface definition
    /// </summary>
    public interface IThemeResourceService : IEditableComponentService
    {
        /// <summary>
        /// Gets the timestamp of the last update
        /// </summary>
        long LastUpdateTimestamp { get; }

        /// <summary>
        /// Creates a ThemeResourceDco for a project
        /// </summary>
        /// <param name="project">The project</param>
        /// <param name="libraryDefinition">The library definition</param>
        /// <param name="themeName">The name of the theme</param>
        /// <param name="resourceFileName">The resource file name</param>
        /// <returns>A ThemeResourceDco instance</returns>
        ThemeResourceDco CreateThemeResourceDco(IProjectDefinition project, ILibraryDefinition libraryDefinition, string themeName, string resourceFileName);

        /// <summary>
        /// Finds a ThemeResource by id
        /// </summary>
        /// <param name="resourceId">The resource id</param>
        /// <returns>The ThemeResource with the specified id</returns>
        ThemeResource FindById(Identifier resourceId);

        /// <summary>
        /// Retrieves all theme resources known to the service.
        /// </summary>
        IEnumerable<ThemeResource> RetrieveResources();

        /// <summary>
        /// Lists the theme names available for a project.
        /// </summary>
        IList<string> RetrieveThemeNamesForProject(IProjectDefinition project);
        /// <summary>
        /// Retrieves the theme resources and the style resources for a named theme.
        /// </summary>
        IEnumerable<ThemeResource> RetrieveThemeResources(string themeName);
        IEnumerable<ThemeResource> RetrieveStyleResources(string themeName);
        /// <summary>
        /// Overloads limited to one library. The last one states explicitly whether common
        /// resources are included.
        /// </summary>
        IEnumerable<ThemeResource> RetrieveThemeResources(ILibraryDefinition libraryDefinition, string themeName);
        IEnumerable<ThemeResource> RetrieveThemeResources(ILibraryDefinition libraryDefinition, string themeName, bool includeCommon);

        /// <summary>
        /// Saves a theme resource with the specified content stream
        /// </summary>
        /// <param name="themeResource">The theme resource</param>
        /// <param name="contentStream">The content stream</param>
        void Save(ThemeResource themeResource, Stream contentStream);
    }
}
