/*
 * Declares one Visit overload per usage location class, twenty-two in all. IUsageLocation.Accept
 * takes this visitor, so a location can pass itself to the overload matching its type. Code can
 * then act per location kind without type tests. Adding a location class means adding an overload
 * here, which every implementing visitor must then provide.
 */
namespace MiriRa.Refactoring
{
    public interface IUsageLocationVisitor
    {
        void Visit(ProcessNodeUsageLocation processNodeUsageLocation);
        void Visit(ProcessDefinitionUsageLocation processDefinitionUsageLocation);
        /// <summary>
        /// One overload covers service process definitions, while UsageLocationType names the Rest,
        /// Soap and Grpc kinds separately.
        /// </summary>
        void Visit(ServiceProcessDefinitionUsageLocation serviceProcessDefinitionUsageLocation);
        void Visit(ViewElementNodeUsageLocation viewElementNodeUsageLocation);
        void Visit(ViewElementPackNodeUsageLocation viewElementPackNodeUsageLocation);
        void Visit(ViewElementContainerUsageLocation viewElementContainerUsageLocation);
        void Visit(EventDefinitionUsageLocation eventDefinitionUsageLocation);
        void Visit(ProcessParameterUsageLocation processParameterUsageLocation);
        void Visit(EntityDefinitionUsageLocation entityDefinitionUsageLocation);
        void Visit(PropertyUsageLocation propertyUsageLocation);
        void Visit(QueryServiceUsageLocation queryServiceUsageLocation);
        void Visit(ExternalProcessDefinitionUsageLocation externalProcessDefinitionUsageLocation);
        /// <summary>
        /// Rest, external, Soap and Grpc parameter locations each get their own overload, unlike
        /// service process definitions.
        /// </summary>
        void Visit(RestProcessParameterUsageLocation restProcessParameterUsageLocation);
        void Visit(ExternalProcessParameterUsageLocation externalProcessParameterUsageLocation);
        void Visit(SoapProcessParameterUsageLocation soapProcessParameterUsageLocation);
        void Visit(GrpcProcessParameterUsageLocation grpcProcessParameterUsageLocation);
        void Visit(ExternalReferenceUsageLocation externalReferenceUsageLocation);
        void Visit(ServiceReferenceUsageLocation serviceReferenceUsageLocation);
        void Visit(DataTransferDefinitionUsageLocation dataTransferDefinitionUsageLocation);
        void Visit(ServiceSecurityUsageLocation serviceSecurityUsageLocation);
        /// <summary>
        /// The parameter is named restServiceAddressUsageLocation, but its type is the general
        /// ServiceAddressUsageLocation.
        /// </summary>
        void Visit(ServiceAddressUsageLocation restServiceAddressUsageLocation);
        /// <summary>
        /// Overload order has no effect on which Visit is chosen; only the argument type matters.
        /// </summary>
        void Visit(ExternalReferenceResourceUsageLocation externalReferenceResourceUsageLocation);
    }
}
