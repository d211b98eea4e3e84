/*
 * Builds startup status data holding one display string, which is either passed in directly or
 * derived from a ModelType. The ModelType constructor maps each model kind to a loading message
 * and groups several service-related kinds under one text.
 */
using Renravel.Common.Events;
using Renravel.Common;

namespace MiriRa.Events
{
    public class RenravelStartupStatusEvent : CompositeEventBase<RenravelStartupStatusEvent, RenravelStartupStatusEventData>
	{
	}

    public class RenravelStartupStatusEventData : EventDataBase
    {
        public string Status {get; private set;}

        /// <summary>
        /// Stores the text unchanged; because the setter is private, only these two constructors
        /// ever assign Status.
        /// </summary>
        public RenravelStartupStatusEventData(string status)
        {
            Status = status;
        }

        public RenravelStartupStatusEventData(ModelType modelType)
        {
            switch (modelType)
            {
                case ModelType.ProcessDiagram:
                    Status = "Loading behaviors";
                    break;
                case ModelType.ForeignKeyEntityDiagram:
                    Status = "Loading entities";
                    break;
                // Six model types fall through to one message, so ServiceDiagram and
                // ExternalProcess both yield "Loading services".
                case ModelType.AppLogicDiagram:
                case ModelType.ServiceDiagram:
                case ModelType.ExternalServiceDiagram:
                case ModelType.DataTransferDiagram:
                case ModelType.ExternalProcess:
                case ModelType.ServiceDefinition:
                    Status = "Loading services";
                    break;
                case ModelType.DataContractDiagram:
                    Status = "Loading data contracts";
                    break;
                case ModelType.ViewElementDiagram:
                    Status = "Loading view elements";
                    break;
                case ModelType.ViewDiagram:
                    Status = "Loading views";
                    break;
                case ModelType.ViewElementPack:
                    Status = "Loading element packs";
                    break;
                case ModelType.QueryService:
                    Status = "Loading queries";
                    break;
                // None assigns nothing and leaves Status null, so readers must allow for a missing
                // message.
                case ModelType.None:
                    break;
                // Any ModelType not listed above receives the generic message rather than null.
                default:
                    Status = "Loading additional models";
                    break;
            }
        }
    }
}
