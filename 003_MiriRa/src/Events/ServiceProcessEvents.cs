/*
 * Defines added, deleted and updated events for REST, gRPC and SOAP service processes, nine event
 * classes in all. Each event class is paired through its generic base with its own payload type.
 * Every payload holds one definition reference, typed to the interface for its kind. The
 * constructor sets that reference, and it stays publicly settable afterwards.
 */
using Renravel.Common.Events;
using MiriRa;
using MiriRa.WebService;

namespace MiriRa.Events
{
    /// <summary>
    /// The REST additions event. Its payload type is what separates it from the gRPC and SOAP
    /// counterparts.
    /// </summary>
    public class RestServiceProcessAddedEvent : CompositeEventBase<RestServiceProcessAddedEvent, RestServiceProcessAddedEventData>
    {
    }

    /// <summary>
    /// Carries the REST definition that was added. There is no null check, so a null argument is
    /// stored as given.
    /// </summary>
    public class RestServiceProcessAddedEventData : EventDataBase
    {
        public IRestServiceProcessDefinition ServiceProcess { get; set; }

        public RestServiceProcessAddedEventData(IRestServiceProcessDefinition serviceProcess)
        {
            ServiceProcess = serviceProcess;
        }
    }

    public class RestServiceProcessDeletedEvent : CompositeEventBase<RestServiceProcessDeletedEvent, RestServiceProcessDeletedEventData>
    {
    }

    /// <summary>
    /// The deleted payload holds the whole definition rather than an identifier, so the removed
    /// process's details can still be read from it.
    /// </summary>
    public class RestServiceProcessDeletedEventData : EventDataBase
    {
        public IRestServiceProcessDefinition ServiceProcess { get; set; }

        public RestServiceProcessDeletedEventData(IRestServiceProcessDefinition serviceProcess)
        {
            ServiceProcess = serviceProcess;
        }
    }

    public class RestServiceProcessUpdatedEvent : CompositeEventBase<RestServiceProcessUpdatedEvent, RestServiceProcessUpdatedEventData>
    {
    }

    /// <summary>
    /// Structurally identical to the REST added and deleted payloads, so only the event type
    /// distinguishes an update.
    /// </summary>
    public class RestServiceProcessUpdatedEventData : EventDataBase
    {
        public IRestServiceProcessDefinition ServiceProcess { get; set; }
        public RestServiceProcessUpdatedEventData(IRestServiceProcessDefinition serviceProcess)
        {
            ServiceProcess = serviceProcess;
        }
    }
    /// <summary>
    /// The gRPC events mirror the REST set but take IGrpcServiceProcessDefinition, so a REST or
    /// SOAP definition cannot be passed to them.
    /// </summary>
    public class GrpcServiceProcessAddedEvent : CompositeEventBase<GrpcServiceProcessAddedEvent, GrpcServiceProcessAddedEventData>
    {
    }

    public class GrpcServiceProcessAddedEventData : EventDataBase
    {
        public IGrpcServiceProcessDefinition ServiceProcess { get; set; }

        public GrpcServiceProcessAddedEventData(IGrpcServiceProcessDefinition serviceProcess)
        {
            ServiceProcess = serviceProcess;
        }
    }    
    /// <summary>
    /// The SOAP additions event, typed to ISoapServiceProcessDefinition.
    /// </summary>
    public class SoapServiceProcessAddedEvent : CompositeEventBase<SoapServiceProcessAddedEvent, SoapServiceProcessAddedEventData>
    {
    }

    public class SoapServiceProcessAddedEventData : EventDataBase
    {
        public ISoapServiceProcessDefinition ServiceProcess { get; set; }

        public SoapServiceProcessAddedEventData(ISoapServiceProcessDefinition serviceProcess)
        {
            ServiceProcess = serviceProcess;
        }
    }
    public class GrpcServiceProcessDeletedEvent : CompositeEventBase<GrpcServiceProcessDeletedEvent, GrpcServiceProcessDeletedEventData>
    {
    }

    public class GrpcServiceProcessDeletedEventData : EventDataBase
    {
        public IGrpcServiceProcessDefinition ServiceProcess { get; set; }

        public GrpcServiceProcessDeletedEventData(IGrpcServiceProcessDefinition serviceProcess)
        {
            ServiceProcess = serviceProcess;
        }
    }
    public class SoapServiceProcessDeletedEvent : CompositeEventBase<SoapServiceProcessDeletedEvent, SoapServiceProcessDeletedEventData>
    {
    }

    public class SoapServiceProcessDeletedEventData : EventDataBase
    {
        public ISoapServiceProcessDefinition ServiceProcess { get; set; }

        public SoapServiceProcessDeletedEventData(ISoapServiceProcessDefinition serviceProcess)
        {
            ServiceProcess = serviceProcess;
        }
    }
    /// <summary>
    /// As with REST, the gRPC update payload matches the added and deleted payloads, so the event
    /// type alone marks the change.
    /// </summary>
    public class GrpcServiceProcessUpdatedEvent : CompositeEventBase<GrpcServiceProcessUpdatedEvent, GrpcServiceProcessUpdatedEventData>
    {
    }

    public class GrpcServiceProcessUpdatedEventData : EventDataBase
    {
        public IGrpcServiceProcessDefinition ServiceProcess { get; set; }
        public GrpcServiceProcessUpdatedEventData(IGrpcServiceProcessDefinition serviceProcess)
        {
            ServiceProcess = serviceProcess;
        }
    }
    public class SoapServiceProcessUpdatedEvent : CompositeEventBase<SoapServiceProcessUpdatedEvent, SoapServiceProcessUpdatedEventData>
    {
    }

    /// <summary>
    /// SOAP updates complete the added, deleted and updated set for each of the three kinds.
    /// </summary>
    public class SoapServiceProcessUpdatedEventData : EventDataBase
    {
        public ISoapServiceProcessDefinition ServiceProcess { get; set; }
        public SoapServiceProcessUpdatedEventData(ISoapServiceProcessDefinition serviceProcess)
        {
            ServiceProcess = serviceProcess;
        }
    }
}
