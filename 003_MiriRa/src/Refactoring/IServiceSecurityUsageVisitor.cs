/*
 * Extends the usage visitor with one visit, for service security usages.
 */
namespace MiriRa.Refactoring
{
    public interface IServiceSecurityUsageVisitor:IUsageVisitor
    {
        void Visit(ServiceSecurityUsage serviceSecurityUsage);
    }
}
