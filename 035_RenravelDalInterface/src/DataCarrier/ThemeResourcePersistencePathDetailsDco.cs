/*
 * Builds its theme resource details through the parameterless base constructor, so ModelType and
 * ModelIdentifier keep their defaults unless a caller sets them.
 */
using Renravel.Common;
using Renravel.Common.ServiceLocation;

namespace Renravel.Dal.Interface.DataCarrier
{
    /// <summary>
    /// Locates a theme resource through its ThemeResourceDco instead of a model identifier.
    /// </summary>
    public class ThemeResourcePersistencePathDetailsDco : PersistencePathDetailsDco
    {
        public ThemeResourceDco ThemeResourceDco { get; set; }

        public ThemeResourcePersistencePathDetailsDco(Project.ProjectDco projectDco, Project.LibraryDco libraryDco, Renravel.Common.Configuration.ComponentType componentType, ThemeResourceDco themeResourceDco)
        {
            ProjectDco = projectDco;
            LibraryDco = libraryDco;
            ComponentType = componentType;
            ThemeResourceDco = themeResourceDco;
        }

        /// <summary>
        /// Passes ModelIdentifier, unset by the constructor, together with the theme resource to a
        /// GetFileSystemPath overload. Unlike the base version it stores no result, so every call
        /// asks the path service again.
        /// </summary>
        public override string GetPersistencePath()
        {
            return ServiceFactory.Current.Create<IFileSystemPathDao>().GetFileSystemPath(ProjectDco, LibraryDco, ModelIdentifier, ThemeResourceDco);
        }
    }
}
