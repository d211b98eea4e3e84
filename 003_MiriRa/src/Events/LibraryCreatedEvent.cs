/*
 * Defines the library-created event, whose payload holds the new library definition. The private
 * setter means only the constructor assigns it, so it cannot be replaced later.
 */
using Renravel.Common.Events;
using MiriRa.Project;

namespace MiriRa.Events
{
    public class LibraryCreatedEvent : CompositeEventBase<LibraryCreatedEvent, LibraryCreatedEventData>
    {
    }

    public class LibraryCreatedEventData : EventDataBase
    {
        public ILibraryDefinition NewLibraryDefinition { get; private set; }

        public LibraryCreatedEventData(ILibraryDefinition newLibraryDefinition)
        {
            NewLibraryDefinition = newLibraryDefinition;
        }
    }
}
