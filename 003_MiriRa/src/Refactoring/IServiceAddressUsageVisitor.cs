/*
 * Extends the usage visitor with visits for plain and expression service address usages.
 */
namespace MiriRa.Refactoring
{
    public interface IServiceAddressUsageVisitor:IUsageVisitor
    {
        void Visit(ServiceAddressUsage serviceAddressUsage);
        void Visit(ExpressionServiceAddressUsage serviceAddressUsage);
    }
}
