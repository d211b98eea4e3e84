/*
 * Empty base that CompositeEventBase requires every event's data type to derive from.
 */
using Prism.Events;

namespace Renravel.Common.Events
{
	public abstract class EventDataBase
	{
	}
}
