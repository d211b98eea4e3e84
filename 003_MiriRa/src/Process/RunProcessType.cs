using Renravel.Common.Attribute;

namespace MiriRa.Process
{
    /// <summary>
    /// Kinds of process a run-process node can call; FriendlyName finishes the designer's sentence,
    /// which is why most end with a period. Renravel* members call back into Renravel's own
    /// services, the others external ones.
    /// </summary>
    public enum RunProcessType
    {
        [FriendlyName("service process.")]
        ServiceProcess,

        [FriendlyName("renravel service process.")]
        RenravelServiceProcess,

        [FriendlyName("REST service process.")]
        RestServiceProcess,

        [FriendlyName("renravel REST service process.")]
        RenravelRestServiceProcess,

        [FriendlyName("renravel gRPC service process.")]
        RenravelGrpcServiceProcess,

        [FriendlyName("gRPC service process.")]
        GrpcServiceProcess,

        [FriendlyName("process that belongs to an entity type.")]
        EntityStatic,

        [FriendlyName("process on an specific instance of an entity.")]
        EntityInstance,

        [FriendlyName("process that belongs to a view element.")]
        Element,

        [FriendlyName("process that belongs to a view.")]
        View,

        [FriendlyName("process that belongs to a data contract")]
        DataTransfer,

        [FriendlyName("process on an specific instance of a data transfer.")]
        DataTransferInstance,

        [FriendlyName("process that belongs to an external reference")]
        ExternalReference,

        [FriendlyName("process that belongs to a state machine.")]
        StateMachineProcessType,

        [FriendlyName("process on an specific instance of a state machine.")]
        StateMachineProcessInstance
    }
}
