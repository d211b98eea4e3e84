using Renravel.Common.Events;

namespace MiriRa.Data
{
    /// <summary>
    /// An <see cref="Prism.Events.PubSubEvent{T}"/> that raises <see cref="UpdateDatabaseEventData"/>
    /// </summary>
    public class UpdateDatabaseEvent : CompositeEventBase<UpdateDatabaseEvent, UpdateDatabaseEventData>
    {
    }

    /// <summary>
    /// Payload for UpdateDatabaseEvent. Subscribers may receive several of these during one update.
    /// The one with Complete set to true is the last.
    /// </summary>
    public class UpdateDatabaseEventData : EventDataBase
    {
        /// <summary>
        /// Gets the status of the database update action
        /// </summary>
        public DatabaseUpdateStatus Status { get; private set; }

        /// <summary>
        /// Gets a message describing the Status
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the event is complete and no more events are coming.
        /// </summary>
        public bool Complete { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateDatabaseEventData" /> class.
        /// </summary>
        /// <param name="status">The status of the database update action.</param>
        /// <param name="message">A message describing the Status.</param>
        /// <param name="complete">If true, the event is complete and no more events are coming.</param>
        public UpdateDatabaseEventData(DatabaseUpdateStatus status, string message, bool complete)
        {
            // All values are fixed at construction, because the setters are private.
            this.Status = status;
            this.Message = message;
            this.Complete = complete;
        }
    }
}
