/*
 * Records one place where a process is used: the process found, the location and the kind of
 * usage. These are set once in the constructor, and IsPassive is the only property that can change
 * later. Visitors reach it through the typed Accept, or through the explicit IFoundUsage.Accept,
 * which casts the general visitor first; both log and rethrow any exception. There is no Equals
 * override, so two instances are equal only when they are the same object.
 */
namespace MiriRa.Refactoring
{
    using System;
    using System.Runtime.CompilerServices;

    using Renravel.Common;
    using MiriRa.Common;
    using MiriRa.Process;

    /// <summary>
    /// Stores information about a usage of a process.
    /// </summary>
    public class ProcessUsage : IFoundUsage<IProcessUsageVisitor>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProcessUsage(IProcessDefinition processDefinition, IUsageLocation usageLocation, UsageType usageType)
        {
            // Arguments are stored as given, with no null checks; the finders pass the matched
            // definition and a newly built location.
            this.ProcessDefinition = processDefinition;
            this.UsageLocation = usageLocation;
            this.UsageType = usageType;
        }

        public IProcessDefinition ProcessDefinition
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get;
            [MethodImpl(MethodImplOptions.NoInlining)] private set;
        }

        public bool IsPassive { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public string DisplayName
        {
            // The cast throws InvalidCastException if the definition does not implement
            // INamespaceProvider, and a null definition makes the property access throw.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ((INamespaceProvider)this.ProcessDefinition).QualifiedName; }
        }

        public IUsageLocation UsageLocation
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get;
            [MethodImpl(MethodImplOptions.NoInlining)] private set;

        }

        public UsageType UsageType
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get;
            [MethodImpl(MethodImplOptions.NoInlining)] private set;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Accept(IProcessUsageVisitor visitor)
        {
            try
            {
                visitor.Visit(this);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "accepting the visitor [{0}]", visitor);

                throw;
            }
        }

        /// <summary>
        /// Explicit implementation, so it can only be reached through an IFoundUsage reference; a
        /// visitor that does not implement IProcessUsageVisitor fails the cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IFoundUsage.Accept(IUsageVisitor usageVisitor)
        {
            try
            {
                this.Accept((IProcessUsageVisitor)usageVisitor);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "accepting the visitor [{0}]", usageVisitor);

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return $"DisplayName: {this.DisplayName}, ProcessDefinition: {this.ProcessDefinition}, UsageLocation: {this.UsageLocation}";
        }
    }
}
