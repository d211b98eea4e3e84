/*
 * Extends the usage visitor with visits for plain and expression service reference usages.
 */
namespace MiriRa.Refactoring
{
    public interface IServiceReferenceUsageVisitor : IUsageVisitor
    {
        void Visit(ServiceReferenceUsage serviceReferenceUsage);
         void Visit(ExpressionServiceReferenceUsage serviceReferenceUsage);
    }
}
