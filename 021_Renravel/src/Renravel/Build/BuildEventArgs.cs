/*
 * Declares two enums, one for build event kinds and one for build stages.
 */
using MiriRa;

namespace Renravel.Build
{
    public enum RenravelBuildEventType
    {
        Information,
        Begin,
        End,
    }

    public enum RenravelBuildStage
    {
        /// <summary>
        /// Values are implicit, counting from zero, so Start is 0 and Complete is 5.
        /// </summary>
        Start,
        GeneratingIl,
        CompilingIl,
        BuildingProject,
        DeployingWebsite,
        Complete,
    }
}
