/*
 * A payload whose Cancel flag starts false until something sets it.
 */
using Renravel.Common.Events;

namespace MiriRa.Events
{
    public class CancelableEventData : EventDataBase
    {
        public bool Cancel { get; set; }

        public CancelableEventData()
        {
        }
    }
}
