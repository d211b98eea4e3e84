/*
 * Extends the process node visitor with an ordered hash set of found usages.
 */
using Renravel.Common.Collection;
using MiriRa.Process;

namespace MiriRa.Refactoring
{
    public interface IUsageFinderProcessNodeVisitor : IProcessNodeVisitor
    {
        OrderedHashSet<IFoundUsage> FoundUsages { get; }
    }
}
