/*
 * The data class has no constructor, so ProjectId is filled through its setter and stays at its
 * default if never set.
 */
using Renravel.Common.Events;
using Renravel.Common.Identifiers;

namespace MiriRa.Events
{
	public class ProjectReloadBeginEvent : CompositeEventBase<ProjectReloadBeginEvent, ProjectReloadBeginEventData>
	{
	}

	public class ProjectReloadBeginEventData : EventDataBase
	{
		public Identifier ProjectId { get; set; } 
	}
}
