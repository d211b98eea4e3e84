using Renravel.Common.Events;
using Renravel.Common.Identifiers;

namespace MiriRa.Events
{
    /// <summary>
    /// The payload for BatchClosedEvent.
    /// </summary>
    public class BatchClosedEventData : EventDataBase
    {
        /// <summary>
        /// Identifier of the newly created batch
        /// </summary>
        public Identifier BatchChangeId { get; set; }

        /// <summary>
        /// The id is stored as given, with no null check.
        /// </summary>
        public BatchClosedEventData(Identifier batchChangeId)
        {
            BatchChangeId = batchChangeId;
        }
    }
}
