/*
 * Extends the usage visitor with four visits: container, entity and expression view usages, and
 * variable assignment item usages.
 */
namespace MiriRa.Refactoring
{
    public interface IViewUsageVisitor:IUsageVisitor
    {
        void Visit(ViewElementContainerViewUsage viewElementContainerViewUsage);
        void Visit(EntityViewUsage entityViewUsage);
        void Visit(ExpressionViewUsage viewUsage);
        void Visit(VariableAssignmentItemUsage variableAssignmentItemUsage);
    }
}
