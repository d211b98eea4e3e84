using Renravel.Common;
using Renravel.Common.ServiceLocation;

namespace Renravel.Dal.Interface.DataCarrier
{
    /// <summary>
    /// Has no constructor of its own, so it needs a parameterless base constructor.
    /// </summary>
    public class ThemeResourcePersistencePathDetailsDco : PersistencePathDetailsDco
    {
        public ThemeResourceDco ThemeResourceDco { get; set; }

        public override string GetPersistencePath()
        {
            // Passes the theme resource instead of the model type, so the lookup depends on that
            // resource and is not cached.
            return ServiceFactory.Current.Create<IFileSystemPathDao>().GetFileSystemPath(ProjectDco, LibraryDco, ModelIdentifier, ThemeResourceDco);
        }
    }
}
