/*
 * As with the begin event, ProjectId is set only through its setter and stays at its default if
 * left unset.
 */
using Renravel.Common.Events;
using Renravel.Common.Identifiers;

namespace MiriRa.Events
{
	public class ProjectReloadEndEvent : CompositeEventBase<ProjectReloadEndEvent, ProjectReloadEndEventData>
	{
	}

	public class ProjectReloadEndEventData : EventDataBase
	{
		public Identifier ProjectId { get; set; } 
	}
}
