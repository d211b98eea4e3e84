/*
 * Extends the expression visitor with a read-only collection of found usages.
 */
using System.Collections.ObjectModel;
using MiriRa.Expression;

namespace MiriRa.Refactoring
{
    public interface IUsageExpressionVisitor:IExpressionVisitor
    {
        ReadOnlyCollection<IFoundUsage> FoundUsages { get; }
    }
}
