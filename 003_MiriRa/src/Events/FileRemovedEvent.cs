/*
 * Defines the file-removed event. Its payload records the removed file's name and type; the
 * constructor sets both, and both remain writable afterwards.
 */
using Renravel.Common.Events;
using MiriRa;

namespace MiriRa.Events
{
    public class FileRemovedEvent : CompositeEventBase<FileRemovedEvent, FileRemovedEventData>
    {           
    }

    public class FileRemovedEventData : EventDataBase
    {
        public string FileName { get; set; }
        public FileType FileType { get; set; }

        public FileRemovedEventData(FileType fileType, string fileName)
        {
            FileType = fileType;
            FileName = fileName;
        }
    }
}
