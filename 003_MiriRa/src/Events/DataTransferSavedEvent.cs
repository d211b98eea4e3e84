/*
 * Pairs a self-typed composite event with a data class holding one data transfer definition, given
 * at construction and still replaceable through its public setter.
 */
using Renravel.Common.Events;
using MiriRa.DataTransfer;

namespace MiriRa.Events
{
    public class DataTransferSavedEvent : CompositeEventBase<DataTransferSavedEvent, DataTransferSavedEventData>
    {
    }

    public class DataTransferSavedEventData : EventDataBase
    {
		public IDataTransferDefinition DataTransfer { get; set; } 

        public DataTransferSavedEventData(IDataTransferDefinition dataTransfer)
        {
            DataTransfer = dataTransfer;
        }
    }
}
