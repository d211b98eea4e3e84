/*
 * Extends the usage visitor with visits for plain and expression service process usages.
 */
namespace MiriRa.Refactoring
{
    public interface IServiceProcessUsageVisitor:IUsageVisitor
    {
        void Visit(ServiceProcessUsage serviceProcessUsage);
        void Visit(ExpressionServiceProcessUsage serviceProcessUsage);
    }
}
