using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using VelroLor.Core.Model;

namespace VelroLor.Core.Event
{
	/// <summary>
	/// An object to track the state and results of an Event Execution.  It's Populated when an
	/// eventType is created from a definition and updated as the event progresses.
	/// </summary>
	/// <remarks>
	/// pending > pending > progress of tracking to the end.   or pending > deleted
	///             RevertDate filled
	/// Completed > reversed > deleted  Or Completed > reversed > Pending > on and on
	/// Completed > Delete > Deleted Entity physically deleted from database
	/// </remarks>
	public class ALDENOREventRegistration
	{
		/// <summary>
		/// Zero means the row has no database id yet.
		/// </summary>
		private int _eventRegistrationId = 0;
		private int? _eventProcessId;
		/// <summary>
		/// Defaults to the UTC construction time; callers supplying local time will mix kinds with
		/// this default.
		/// </summary>
		private DateTime _effectiveDate = DateTime.UtcNow;
		private DateTime? _addedTime;
		private DateTime? _modifiedTime;
		private DateTime? _executedDate;
		private DateTime? _executionStartTime;
		private DateTime? _executionEndTime;
		private bool _isComplete = false;
		private int? _scheduledByEventRegistrationId;
		private int? _reversedEventRegistrationId;
		private int? _resetToPendingEventRegistrationId;
		private int? _deletedByEventRegistrationId;
		private bool _addedToCreateIntersectionEntry = false; // When the event executes, the data entry activities are 
		// "batched" into a single call to CreateEvents.  This value prevents
		// events that have already been added to the batch, but which need
		// to be written to the database by other events, from being re-added 
		// to a second batch, with the eventregistrationid not yet set/updated.  
		// This flag is not set to true till the CreateEvents batch has completed.
		// NOT Persisted Directly.  Used to stop possible duplicate writes in service methods.
		private byte[] _timeStamp;
        /// <summary>
        /// InputsXml, TimeStamp and EventInformationXml are excluded from XmlSerializer output, so
        /// they travel only through direct property access.
        /// </summary>
        private string _inputsXml;
        /// <summary>
        /// Kept separately from _eventInformation; nothing here regenerates it from that object, so
        /// the two drift until serialized explicitly.
        /// </summary>
        private string _eventInformationXml;
        // Gathers information as the event is executed that needs
        // to be persisted alongside the EventRegistration.
        private EventInformation _eventInformation = null;

        /// <summary>
        /// Null until the first AddUnpreparedEntity call, so UnpreparedEntities may return null.
        /// </summary>
        private List<PersistableEntity> _unpreparedEntities;


        #region Constructors
        public ALDENOREventRegistration()
		{
		}
		#endregion Constructors

		#region Properties

        /// <summary>
        /// Abstract access for the inputs xml
        /// </summary>
        [XmlIgnore]
        public string InputsXml
        {
            get
            {
                return _inputsXml;
            }
            set
            {
                _inputsXml = value;
            }
        }

        /// <summary>
        /// Abstract access for the Timestamp
        /// </summary>
        [XmlIgnore]
        public byte[] TimeStamp
        {
            get
            {
                return _timeStamp;
            }
            set
            {
                _timeStamp = value;
            }
        }

        /// <summary>
        /// Xml that takes the image of the EventInformation object and allows it
        /// to be persisted to the database.
        /// </summary>
        [XmlIgnore]
        public string EventInformationXml
        {
            get
            {
                return _eventInformationXml;
            }
            set
            {
                _eventInformationXml = value;
            }
        }

        /// <summary>
        /// ID for this single instance of an event that has been registered
        /// </summary>
        public int EventRegistrationId
        {
            get { return _eventRegistrationId; }
            set { _eventRegistrationId = value; }
        }

        /// <summary>
        /// ID of the event which defines the actions which will be executed
        /// </summary>
        public int? EventProcessId
        {
            get { return _eventProcessId; }
            set { _eventProcessId = value; }
        }

        /// <summary>
        /// Date that this event is effective in the system.  Used to determin
        /// the order of events
        /// </summary>
        public DateTime EffectiveDate
        {
            get { return _effectiveDate; }
            set { _effectiveDate = value; }
        }

        /// <summary>
        /// Date and time the event is submitted -- entered into the system.
        /// Used to track when the event was submitted.
        /// </summary>
        public DateTime? AddedTime
        {
            get { return _addedTime; }
            set { _addedTime = value; }
        }

        /// <summary>
        /// Date for last time this row was updated
        /// </summary>
        public DateTime? ModifiedTime
        {
            get { return _modifiedTime; }
            set { _modifiedTime = value; }
        }

        /// <summary>
        /// Date that the underlying event was successfully executed
        /// </summary>
        public DateTime? ExecutedDate
        {
            get { return _executedDate; }
            set { _executedDate = value; }
        }

        /// <summary>
        /// Date and time that the execution of the event began.  Used to track
        /// how long events take to execute
        /// </summary>
        public DateTime? ExecutionStartTime
        {
            get { return _executionStartTime; }
            set { _executionStartTime = value; }
        }

        /// <summary>
        /// Date and time that the execution of an event ended.  Used to track
        /// how long events take to execute
        /// </summary>
        public DateTime? ExecutionEndTime
        {
            get { return _executionEndTime; }
            set { _executionEndTime = value; }
        }

        /// <summary>
        /// True when the event has successfully reached the end of execution
        /// </summary>
        public bool IsComplete
        {
            get { return _isComplete; }
            set { _isComplete = value; }
        }

        /// <summary>
        /// ID of the event which scheduled the execution of this event.
        /// </summary>
        public int? ScheduledByEventRegistrationId
        {
            get { return _scheduledByEventRegistrationId; }
            set { _scheduledByEventRegistrationId = value; }
        }

        /// <summary>
        /// ID of the event which contains the information to reverse the effect of this event
        /// from the database
        /// </summary>
        public int? ReversedEventRegistrationId
        {
            get { return _reversedEventRegistrationId; }
            set { _reversedEventRegistrationId = value; }
        }

        /// <summary>
        /// ID of the event which will revert a completed event to the pending state
        /// so that it can be altered, then re-executed.
        /// </summary>
        public int? ResetToPendingEventRegistrationId
        {
            get { return _resetToPendingEventRegistrationId; }
            set { _resetToPendingEventRegistrationId = value; }
        }

        /// <summary>
        /// ID of the event which contains the information to delete this event from the database
        /// </summary>
        public int? DeletedByEventRegistrationId
        {
            get { return _deletedByEventRegistrationId; }
            set { _deletedByEventRegistrationId = value; }
        }

        /// <summary>
        /// Used to indicate to the PersistableEntityRegistrationTracker that the 
        /// EventRegistration row has already been added to the batch to be written.
        /// So that the Event registration id is populated for use in the key_col_alt
        /// columns of the SharedDB.Events.IntersectionTables.
        /// </summary>
        public bool AddedToCreateIntersectionEntry
        {
            get { return _addedToCreateIntersectionEntry; }
            set { _addedToCreateIntersectionEntry = value; }
        }

        /// <summary>
        /// EventInformation object.  ONLY used to store information across methods.  Serialized and 
        /// stored with the event and accessible after execution from the eventregistration.
        /// </summary>
        public EventInformation EventInformation
        {
            get
            {
                return _eventInformation;
            }
            set
            {
                _eventInformation = value;
            }
        }


        #endregion Properties

        #region Instance Methods
        /// <summary>
        /// Does nothing when the xml is null or empty, leaving any existing EventInformation object
        /// in place; otherwise replaces it, with parse errors propagating.
        /// </summary>
        public void RestoreEventInformation()
        {
            if (_eventInformationXml != null
                && _eventInformationXml != String.Empty)
            {
                this.EventInformation =
                    new EventInformation(_eventInformationXml);
            }
        }
        #endregion Instance Methods


        /// <summary>
        /// Null entries and duplicates are accepted.
        /// </summary>
        public void AddUnpreparedEntity(PersistableEntity unpreparedEntity)
        {
            if (_unpreparedEntities == null)
            {
                _unpreparedEntities = new List<PersistableEntity>();
            }

            _unpreparedEntities.Add(unpreparedEntity);
        }

        /// <summary>
        /// Empties the existing list rather than replacing it, so callers holding the
        /// UnpreparedEntities reference see it cleared too.
        /// </summary>
        public void FlushUnpreparedEntityList()
        {
            if (_unpreparedEntities != null)
            {
                _unpreparedEntities.Clear();
            }
        }


        /// <summary>
        /// Exposes the live list; callers can modify it directly, and it is null before anything
        /// was added.
        /// </summary>
        public List<PersistableEntity> UnpreparedEntities { get { return _unpreparedEntities; } }
    }
}
