using System;
using MiriRa.Common;

namespace Renravel.Build
{
    /// <summary>
    /// Details of the builds progress.
    /// </summary>
    public class RenravelBuildDetail
    {
        /// <summary>
        /// The event type.
        /// </summary>
        public RenravelBuildEventType Type
        {
            get;
            set;
        }
        /// <summary>
        /// The message code or details of the running build.
        /// </summary>
        public string Message
        {
            get;
            set;
        }
        /// <summary>
        /// Informs subscribers that the largest portion of the build was completed.
        /// </summary>
        public bool Complete
        {
            // Set independently of Stage and Type; nothing here ties Complete to a final stage.
            get;
            set;
        }
        /// <summary>
        /// The duration of the event in milliseconds.
        /// </summary>
        public int Milliseconds
        {
            // Holds whole milliseconds as an int, so a fraction is lost and the largest value is
            // about 24.8 days.
            get;
            set;
        }

        /// <summary>
        /// The stage that build event is currently in.
        /// </summary>
        public RenravelBuildStage Stage { get; set; }

        /// <summary>
        /// Shows all five values on one line for logs; a null Message appears as empty text, and
        /// the enums print by name, or by number when a value has no name.
        /// </summary>
        public override string ToString()
        {
            return $"Type: {Type}, Message: {Message}, Complete: {Complete}, Milliseconds: {Milliseconds}, Stage: {Stage}";
        }
    }
}
