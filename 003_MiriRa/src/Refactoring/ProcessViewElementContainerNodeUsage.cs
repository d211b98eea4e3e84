using System;

using MiriRa.Common;
using MiriRa.Process;

using ExceptionLogger = Renravel.Common.ExceptionLogger;
using Guard = Renravel.Common.Utility.Guard;
using Attribute = Renravel.Common.Attribute;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Represents an individual view element container node usage for a process definition.
    /// </summary>
    public class ProcessViewElementContainerNodeUsage : IFoundUsage<IViewElementContainerNodeUsageVisitor>
    {
        #region Properties

        /// <summary>
        /// Returns the view containing the usage.
        /// </summary>
        public IProcessDefinition ProcessDefinition { get; private set; }

        /// <summary>
        /// Gets or sets if the <see cref="IFoundUsage"/> is passive.
        /// </summary>
        public bool IsPassive { get; set; }

        /// <summary>
        /// Returns the display name of the found view usage.
        /// </summary>
        public string DisplayName
        {
            // This reads ProcessDefinition on each call. It follows renames of the process and
            // never holds a stale name. The constructor rejects null, so it cannot throw on a null
            // definition.
            get { return ProcessDefinition.DisplayName; }
        }

        /// <summary>
        /// Gets the <see cref="IUsageLocation"/> where the found usage has occurred.
        /// </summary>
        public IUsageLocation UsageLocation { get; private set; }

        /// <summary>
        /// Gets the <see cref="UsageType"/> of how the <see cref="IFoundUsage"/> has been used.
        /// </summary>
        public UsageType UsageType { get; private set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Parameterized Constructor.
        /// </summary>
        /// <param name="processDefinition">The <see cref="IProcessDefinition"/> that contains the found usage.</param>
        /// <param name="usageLocation">The <see cref="IUsageLocation" /> where the item was found.</param>
        /// <param name="usageType">The <see cref="UsageType"/> of how the <see cref="IFoundUsage"/> has been used.</param>
        public ProcessViewElementContainerNodeUsage([Attribute.NotNull] IProcessDefinition processDefinition, [Attribute.NotNull] IUsageLocation usageLocation, UsageType usageType)
        {
            // Both references are checked before assignment. UsageType is an enum and needs no
            // check.
            Guard.NullArgument(processDefinition, nameof(processDefinition));
            Guard.NullArgument(usageLocation, nameof(usageLocation));

            // The setters are private, so the definition, location and usage type are fixed after
            // construction. Only IsPassive can change later.
            ProcessDefinition = processDefinition;
            UsageLocation = usageLocation;
            UsageType = usageType;
        }
        #endregion Constructors

        #region Methods

        #region Visitor

        /// <summary>
        /// Accepts the specified <paramref name="usageVisitor"/> visiting the specific found usage.
        /// </summary>
        /// <param name="usageVisitor">The <see cref="IUsageVisitor" /> that is accepting the <see cref="IFoundUsage" />.</param>
        void IFoundUsage.Accept(IUsageVisitor usageVisitor)
        {
            try
            {
                // A visitor that is not an IViewElementContainerNodeUsageVisitor makes the cast
                // throw. That exception is logged and rethrown, not ignored.
                Accept((IViewElementContainerNodeUsageVisitor)usageVisitor);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "accepting visitor [{0}]", usageVisitor);
                throw;
            }
        }

        /// <summary>
        /// Accepts the specified <paramref name="visitor"/> visiting the specific found usage.
        /// </summary>
        /// <param name="visitor">The <see cref="IViewElementContainerNodeUsageVisitor" /> that is accepting the <see cref="IFoundUsage" />.</param>
        public void Accept(IViewElementContainerNodeUsageVisitor visitor)
        {
            try
            {
                // Double dispatch picks the Visit overload for process-level usages, as opposed to
                // the overload for expression-level ones.
                visitor.Visit(this);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "accepting the visitor [{0}]", visitor);
                throw;
            }
        }
        #endregion Visitor

        #region Housekeeping Methods

        /// <summary>
        /// Gets a string representation of the <see cref="ProcessViewElementContainerNodeUsage"/>.
        /// </summary>
        /// <returns>A string representation.</returns>
        public override string ToString()
        {
            // Unlike ExpressionViewElementContainerNodeUsage, this type does not override Equals.
            // A collection holding it compares by reference, so the same process found twice stays
            // as two entries.
            return $"ProcessDefinition: {ProcessDefinition}, UsageLocation: {UsageLocation}, UsageType: {UsageType}";
        }
        #endregion Housekeeping Methods

        #endregion Methods
    }
}
