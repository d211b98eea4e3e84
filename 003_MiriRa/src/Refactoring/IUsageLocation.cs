/*
 * Declares where a found usage sits: a display name, the located object, a location kind, and the
 * owning model definition and resource. Accept passes an IUsageLocationVisitor in for double
 * dispatch. The generic variant re-declares Location with a class-constrained type parameter.
 */
using Renravel.Common.Attribute;
using MiriRa.Common;

namespace MiriRa.Refactoring
{
    public interface IUsageLocation
    {
        string DisplayName { get; }

        /// <summary>
        /// Marked NotNull; the generic interface hides it with a typed property that keeps the same
        /// mark.
        /// </summary>
        [NotNull] object Location { get; }

        UsageLocationType LocationType { get; }

        IModelDefinition ModelDefinition { get; }

        IModelDefinitionResource ModelDefinitionResource { get; }

        void Accept(IUsageLocationVisitor usageLocationVisitor);
    }

    /// <summary>
    /// The out modifier makes an IUsageLocation of a derived location type usable as one of its
    /// base type.
    /// </summary>
    public interface IUsageLocation<out TLocation>:IUsageLocation where TLocation:class
    {
        [NotNull]
        new TLocation Location { get; }
    }

    /// <summary>
    /// Unknown is member zero, so it is the default value of any unset UsageLocationType field.
    /// </summary>
    public enum UsageLocationType
    {
        Unknown,
        ProcessNode,
        ViewElementNode,
        ViewElementPackNode,
        ProcessDefinition,
        ProcessParameter,
        EntityEvent,
        ViewElementContainerDefinition,
        EntityDefinition,
        ModelProperty,
        ServiceProcessDefinition,
        RestServiceProcessDefinition,
        SoapServiceProcessDefinition,
        GrpcServiceProcessDefinition,
        QueryServiceDefinition,
        ExternalProcessDefinition,
        RestServiceProcessParameter,
        ExternalProcessParameter,
        SoapServiceProcessParameter,
        GrpcServiceProcessParameter,
        ExternalReferenceDefinition,
        ExternalReferenceResource,
        ServiceReferenceDefinition,
        DataTransferDefinition,
        RestServiceSecurityParameter,
        ServiceAddressDefinition
    }
}
