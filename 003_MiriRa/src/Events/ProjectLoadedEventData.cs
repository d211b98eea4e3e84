/*
 * Carries the loaded project definition and its opened status, both taken by the constructor and
 * left settable.
 */
using Renravel.Common.Events;
using MiriRa.Project;

namespace MiriRa.Events
{
    public class ProjectLoadedEventData : EventDataBase
    {
        public IProjectDefinition ProjectDefinition { get; set; }

        public ProjectOpenedStatus Status { get; set; }

        /// <summary>
        /// Not a constructor parameter, so it stays false unless set after construction.
        /// </summary>
        public bool IsImplicit { get; set; }

        public ProjectLoadedEventData(IProjectDefinition projectDefinition, ProjectOpenedStatus status)
        {
            ProjectDefinition = projectDefinition;
            Status = status;
        }
    }
}
