/*
 * Builds a ProjectEditabilityStatus by asking ProjectLocationService.Current two questions about a
 * project definition. The first is whether every item, including any named external items, can be
 * checked out, which also yields the list of users holding checkouts. The second is whether the
 * local copy is the latest version. The status is then given its user-facing error text, chosen
 * from those two flags.
 */
namespace Renravel.UI.View.ProjectEditor
{
    using System.Collections.Generic;
    using System.Linq;
    using MiriRa.Project;

    /// <summary>This class provides an assistant for providing the project editor status.</summary>
    internal static class ProjectEditabilityStatusAssistant
    {
        /// <summary>Generates the editable mode from the project with external items.</summary>
        /// <param name="projectDefinition">The project definition.</param>
        /// <param name="externalItems">Identifiers of the external items.</param>
        /// <returns>The <see cref="ProjectEditabilityStatus" />.</returns>
        public static ProjectEditabilityStatus GenerateFrom(IProjectDefinition projectDefinition, IEnumerable<string> externalItems)
        {
            // The out userList is passed straight into the status so the error text can name the
            // users who hold checkouts.
            var areAllItemsAvailableForCheckOut = ProjectLocationService.Current.AreAllItemsAvailableForCheckOut(projectDefinition, externalItems, out var userList);
            var isLatestVersion = ProjectLocationService.Current.IsLatestVersion(projectDefinition);

            var projectEditabilityStatus = new ProjectEditabilityStatus(areAllItemsAvailableForCheckOut, isLatestVersion, userList);
            // The error text is written after construction because it is derived from the flags
            // the constructor has just stored.
            UpdateErrorDescription(projectEditabilityStatus);
            return projectEditabilityStatus;
        }

        /// <summary>Generates the editable mode from the project.</summary>
        /// <param name="projectDefinition">The project definition.</param>
        /// <returns>The <see cref="ProjectEditabilityStatus" />.</returns>
        public static ProjectEditabilityStatus GenerateFrom(IProjectDefinition projectDefinition)
        {
            // Passing an empty sequence means only the project's own items are checked for
            // checkout availability.
            return GenerateFrom(projectDefinition, Enumerable.Empty<string>());
        }

        /// <summary>
        /// ErrorMessage is assigned even when the project is editable. When both flags are true, no
        /// branch matches and ErrorDescription keeps its constructed null.
        /// </summary>
        private static void UpdateErrorDescription(ProjectEditabilityStatus projectEditabilityStatus)
        {
            projectEditabilityStatus.ErrorMessage = "The library cannot be edited at this time";

            // The combined case must be tested first. If either single-flag branch came before it,
            // the message naming both problems could never be chosen.
            if (!projectEditabilityStatus.AreAllItemsAvailableForCheckOut && !projectEditabilityStatus.IsLatestVersion)
            {
                projectEditabilityStatus.ErrorDescription = $"One or more files are checked out by following user(s): {projectEditabilityStatus.UserList}. Additionally, you do not have the latest version of the project.";
            }
            else if (!projectEditabilityStatus.AreAllItemsAvailableForCheckOut)
            {
                projectEditabilityStatus.ErrorDescription = $"One or more files are checked out by following user(s): {projectEditabilityStatus.UserList}. Ensure that all files are checked in and try again.";
            }
            else if (!projectEditabilityStatus.IsLatestVersion)
            {
                projectEditabilityStatus.ErrorDescription = "You do not have the latest version of the project.";
            }
        }
    }
}
