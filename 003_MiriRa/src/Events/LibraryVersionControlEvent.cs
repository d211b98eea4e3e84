using Renravel.Common.Events;
using Renravel.Common.Identifiers;

namespace MiriRa.Events
{
    /// <summary>
    /// Raised after a version control action on one library, on several, or on all of them.
    /// </summary>
    public class LibraryVersionControlEvent : CompositeEventBase<LibraryVersionControlEvent, LibraryVersionControlEventData>
    {
    }

    public class LibraryVersionControlEventData : EventDataBase
    {
        /// <summary>
        /// Left at its default when the bool-only constructor is used, so a subscriber must handle
        /// the case where no single library is named.
        /// </summary>
        public Identifier LibraryId { get; set; }

        /// <summary>
        /// When true, subscribers should expect the whole project to be reloaded.
        /// </summary>
        public bool CausesProjectReload { get; set; }

        /// <summary>
        /// Event specific to a specified library.
        /// </summary>
        public LibraryVersionControlEventData(Identifier libraryId, bool causesProjectReload) : this(causesProjectReload)
        {
            // Runs after the chained constructor has already set CausesProjectReload.
            LibraryId = libraryId;
        }
        
        /// <summary>
        /// Event specific to a specified library that does not reload the project.
        /// </summary>
        public LibraryVersionControlEventData(Identifier libraryId) : this(libraryId, false)
        {
        }

        /// <summary>
        /// Used for an event that can be specified for multiple or all libraries, generally used for checkout and recover
        /// which run against all libraries.
        /// </summary>
        public LibraryVersionControlEventData(bool causesProjectReload)
        {
            CausesProjectReload = causesProjectReload;
        }
    }
}
