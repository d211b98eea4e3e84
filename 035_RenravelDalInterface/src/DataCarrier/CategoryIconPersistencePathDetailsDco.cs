/*
 * Describes where a category icon is stored, adding a category name and a hover flag to the base
 * project, library and model details. The path comes from the file-system path service's category
 * icon lookup rather than the base lookup by model identifier.
 */
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;

namespace Renravel.Dal.Interface.DataCarrier
{
    public class CategoryIconPersistencePathDetailsDco : PersistencePathDetailsDco
    {
        public string CategoryName { get; set; }

        public bool IsHover { get; set; }

        public CategoryIconPersistencePathDetailsDco(ProjectDco projectDco, LibraryDco libraryDco, Renravel.Common.Configuration.ComponentType componentType, ModelType modelType,
            Identifier modelIdentifier, string categoryName, bool isHover)
            : base(projectDco, libraryDco, componentType, modelType, modelIdentifier)
        {
            CategoryName = categoryName;
            IsHover = isHover;
        }

        /// <summary>
        /// Unlike the base class, nothing is cached here, so each call creates the path service and
        /// asks it again.
        /// </summary>
        public override string GetPersistencePath()
        {
            return ServiceFactory.Current.Create<IFileSystemPathDao>().GetViewElementCategoryIconPath(ProjectDco, LibraryDco, CategoryName, IsHover);
        }
    }
}
