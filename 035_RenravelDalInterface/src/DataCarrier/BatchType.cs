/*
 * Lists the kinds of batch operation. Only the first seven members carry a FriendlyName, and those
 * names repeat: three members share "Library" and two share "Project". The display name alone
 * therefore cannot tell those members apart.
 */
namespace Renravel.Dal.Interface.DataCarrier
{
    using Renravel.Common.Attribute;

    public enum BatchType
    {
        [FriendlyName("Library")] Library,

        [FriendlyName("Library")] LibraryGroup,

        [FriendlyName("Library")] LibraryDependencies,

        [FriendlyName("New model with behaviors")] NewModelWithProcesses,

        [FriendlyName("Project")] Project,

        [FriendlyName("Project")] ProjectLibrary,

        [FriendlyName("Refactor")] Refactoring,
        /// <summary>
        /// The members from here on carry no FriendlyName attribute.
        /// </summary>
        CategoryIcon,
        Created,
        Dependency,
        FileHistoryFetch,
        LibraryAndBehaviors,
        LibraryAndUsages,
        LibrarySynchronization,
        Merge,
        Other,
        Patch,
        ProcessOwner,
        ProjectAndAllLibraries,
        SelectedLibraryDependencies,
        SelectedLibraryDependents,
        SelectedLibraryNormal,
        UpdateDependencies,
        View,
    }
}
