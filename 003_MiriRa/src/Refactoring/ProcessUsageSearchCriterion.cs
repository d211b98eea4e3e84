/*
 * Decides whether a process definition counts as a usage of one searched process, and of what
 * kind. The answer depends on where the definition was met: as a whole definition, or as the
 * target of a process node. Identity is judged by Id, and derivation through DerivesFrom. The
 * search scope is built lazily from the searched process unless a scope has been set.
 */
namespace MiriRa.Refactoring
{
    using System;
    using System.Runtime.CompilerServices;

    using Renravel.Common;
    using Renravel.Common.Utility;

    using MiriRa.Process;

    /// <summary>
    /// Search criterion to determine if a [see cref="IProcessDefinition"/> is a usage of a [see cref="IProcessDefinition"/>.
    /// </summary>
    public class ProcessUsageSearchCriterion : SearchCriterion
    {
        private readonly IProcessDefinition processToFind;
        /// <summary>
        /// Null until first read or set; the getter then creates a ProcessUsageSearchScope for the
        /// searched process and keeps it for later reads.
        /// </summary>
        private IUsageSearchScope searchScope;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProcessUsageSearchCriterion(IProcessDefinition processToFind)
        {
            Guard.NullArgument(processToFind, nameof(processToFind));

            this.processToFind = processToFind;
        }

        public override IUsageSearchScope SearchScope
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.searchScope ?? (this.searchScope = new ProcessUsageSearchScope(this.processToFind)); }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.searchScope = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsMatch(
            IProcessDefinition processDefinition,
            UsageLocationType locationType,
            out UsageType usageType)
        {
            try
            {
                Guard.NullArgument(processDefinition, nameof(processDefinition));

                // Set to None first, so every false return leaves a defined out value.
                usageType = UsageType.None;

                // Definition level: the same Id gives Self, and a different Id that derives from
                // the searched process gives Descendant. Anything else falls through to false.
                if (locationType == UsageLocationType.ProcessDefinition)
                {
                    if (processDefinition.Id == this.processToFind.Id)
                    {
                        usageType = UsageType.Self;

                        return true;
                    }

                    if (processDefinition.Id != this.processToFind.Id
                        && processDefinition.DerivesFrom(this.processToFind))
                    {
                        usageType = UsageType.Descendant;

                        return true;
                    }
                }
                else
                {
                    // Any other location type: a match is the same Id or derivation. Example:
                    // searching for P, a node calling P gives Process, and a node calling Q that
                    // derives from P gives the combined value Descendant | Process.
                    var isInherited = processDefinition.DerivesFrom(this.processToFind);
                    
                    if (processDefinition.Id == this.processToFind.Id
                        || isInherited)
                    {
                        usageType = isInherited ? UsageType.Descendant | UsageType.Process : UsageType.Process;

                        return true;
                    }
                }
                
                return false;
            }
            catch (Exception ex)
            {
                // Logs the criterion itself as context and rethrows.
                ExceptionLogger.LogException(ex, "determining if criterion [{0}] is matched", this);

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return $"ProcessToFind: {this.processToFind}";
        }
    }
}
