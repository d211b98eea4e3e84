/*
 * Combines the parameter and usage visitors, and adds visits for process and expression view
 * element container node usages.
 */
namespace MiriRa.Refactoring
{
    public interface IViewElementContainerNodeUsageVisitor : IParameterUsageVisitor, IUsageVisitor
    {
        void Visit(ProcessViewElementContainerNodeUsage processViewElementContainerNodeUsage);
        void Visit(ExpressionViewElementContainerNodeUsage processViewElementContainerNodeUsage);
    }
}
