/*
 * Declares the composite event type that carries FileChangedEventData payloads.
 */
using System.Runtime.CompilerServices;
using Renravel.Common.Events;

namespace Renravel.Dal.Interface
{
    public class FileChangedEvent : CompositeEventBase<FileChangedEvent, FileChangedEventData>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FileChangedEvent()
        {
        }
    }
}
