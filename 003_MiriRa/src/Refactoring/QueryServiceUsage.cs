namespace MiriRa.Refactoring
{
    using System;

    using Renravel.Common;
    using Renravel.Common.Attribute;
    using Renravel.Common.Utility;
    using MiriRa.QueryService;

    /// <summary>
    /// Defines the <see cref="QueryServiceUsage" />
    /// </summary>
    public class QueryServiceUsage : IFoundUsage<IQueryServiceUsageVisitor>
    {
        /// <summary>
        /// The definition and location are checked for null in the constructor, so DisplayName and
        /// ToString can dereference them without checks.
        /// </summary>
        private readonly IUsageLocation usageLocation;
        private readonly UsageType usageType;
        /// <summary>
        /// Mutable flag, the only state that can change after construction; nothing in this class
        /// reads it.
        /// </summary>
        private bool isPassive;

        /// <summary>
        /// Gets the DisplayName
        /// </summary>
        public string DisplayName => QueryServiceDefinition.Name;

        /// <summary>
        /// Gets or sets a value indicating whether IsPassive
        /// </summary>
        public bool IsPassive
        {
            get
            {
                return isPassive;
            }
            set
            {
                isPassive = value;
            }
        }

        /// <summary>
        /// Gets the UsageLocation
        /// </summary>
        public IUsageLocation UsageLocation => usageLocation;

        /// <summary>
        /// Gets the UsageType
        /// </summary>
        public UsageType UsageType => usageType;

        /// <summary>
        /// Gets or sets the QueryServiceDefinition
        /// </summary>
        public IQueryServiceDefinition QueryServiceDefinition { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryServiceUsage"/> class.
        /// </summary>
        /// <param name="queryServiceDefinition">The queryservice definition<see cref="IQueryServiceDefinition"/></param>
        /// <param name="usageLocation">The usage location<see cref="IUsageLocation"/></param>
        /// <param name="usageType">The usage type<see cref="UsageType"/></param>
        public QueryServiceUsage([NotNull] IQueryServiceDefinition queryServiceDefinition, [NotNull] IUsageLocation usageLocation, UsageType usageType)
        {
            // Both guards run before any field is assigned, so a failed check leaves no partly
            // built usage behind.
            Guard.NullArgument(queryServiceDefinition, nameof(queryServiceDefinition));
            Guard.NullArgument(usageLocation, nameof(usageLocation));

            this.usageLocation = usageLocation;
            this.usageType = usageType;
            QueryServiceDefinition = queryServiceDefinition;
        }

        /// <summary>
        /// The Accept
        /// </summary>
        /// <param name="visitor">The visitor<see cref="IQueryServiceUsageVisitor"/></param>
        public void Accept(IQueryServiceUsageVisitor visitor)
        {
            try
            {
                // Failures are logged with the visitor and then rethrown unchanged, so callers
                // still see the original exception.
                visitor.Visit(this);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "accepting visitor [{0}]", visitor);
                throw;
            }
        }

        /// <summary>
        /// The Accept
        /// </summary>
        /// <param name="usageVisitor">The usageVisitor<see cref="IUsageVisitor"/></param>
        public void Accept(IUsageVisitor usageVisitor)
        {
            try
            {
                // The cast throws InvalidCastException for any visitor that is not an
                // IQueryServiceUsageVisitor; that exception is logged here and again by the inner
                // Accept before it reaches the caller.
                Accept((IQueryServiceUsageVisitor)usageVisitor);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex
                                             , "accepting visitor [{0}]"
                                             , usageVisitor);

                throw;
            }
        }

        /// <summary>
        /// The ToString
        /// </summary>
        /// <returns>The <see cref="string"/></returns>
        public override string ToString()
        {
            return $"{nameof(QueryServiceDefinition)}: {QueryServiceDefinition}, {nameof(UsageLocation)}: {UsageLocation}, {nameof(UsageType)}: {UsageType}";
        }
    }
}
