/*
 * Defines the file-saved event. The constructor sets only FileType, so FileName stays null until
 * it is assigned separately.
 */
using Renravel.Common.Events;
using MiriRa;

namespace MiriRa.Events
{
    public class FileSavedEvent : CompositeEventBase<FileSavedEvent, FileSavedEventData>
    {           
    }

    public class FileSavedEventData : EventDataBase
    {
        public string FileName { get; set; }
        public FileType FileType { get; set; }

        public FileSavedEventData(FileType fileType)
        {
            FileType = fileType;
        }
    }
}
