/*
 * Intersection-table entry plus the id of the event registration that wrote it and a row
 * timestamp.
 */
namespace VelroLor.Core.Event
{
    public class IntersectionHistoryTableEntry : IntersectionTableEntry
    {
        /// <summary>
        /// Defaults to 0; EventInformation's XML omits this and TimeStamp, so a round trip yields
        /// plain entries without them.
        /// </summary>
        private int _writtenByEventRegistrationId;
        private byte[] _timeStamp;

        #region Constructors
        public IntersectionHistoryTableEntry()
        {
        }
        #endregion Constructors

        #region Properties
        public int WrittenByEventRegistrationId
        {
            get
            {
                return _writtenByEventRegistrationId;
            }
            set
            {
                _writtenByEventRegistrationId = value;
            }
        }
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
        #endregion Properties
    }
}
