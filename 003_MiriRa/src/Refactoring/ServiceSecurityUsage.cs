#region Using Directives

using System;
using Renravel.Common;
using MiriRa.WebService;

#endregion

namespace MiriRa.Refactoring
{
    /// <summary>
    /// IFoundUsage type definition.
    /// </summary>
    public class ServiceSecurityUsage : IFoundUsage<IServiceSecurityUsageVisitor>
    {
        #region IFoundUsage Members

        private readonly IRestSecurityDefinition _restSecurityDefinition;
        /// <summary>
        /// Gets the rest security definition.
        /// </summary>
        /// <value>
        /// The security element.
        /// </value>
        public IRestSecurityDefinition RestSecurityDefinition
        { 
            get
            {
                return _restSecurityDefinition;
            }
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        public string DisplayName
        {
            get
            {
                // Throws if the definition was null when the usage was built, because the
                // constructor does not check it.
                return RestSecurityDefinition.Name;
            }
        }

        /// <summary>
        /// Starts out false; callers may set it after the usage is built.
        /// </summary>
        private bool _isPassive = false;
        /// <summary>
        /// Gets a value indicating whether this instance is passive.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is passive; otherwise, <c>false</c>.
        /// </value>
        public bool IsPassive
        {
            get { return _isPassive; }
            set { _isPassive = value; }
        }

        private readonly IUsageLocation _usageLocation;
        /// <summary>
        /// Gets the usage location.
        /// </summary>
        /// <value>
        /// The usage location.
        /// </value>
        public IUsageLocation UsageLocation
        {
            get
            {
                return _usageLocation;
            }
        }

        private readonly UsageType _usageType;
        /// <summary>
        /// Gets the type of the usage.
        /// </summary>
        /// <value>
        /// The type of the usage.
        /// </value>
        public UsageType UsageType
        {
            get
            {
                return _usageType;
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceSecurityUsage" /> class.
        /// </summary>
        /// <param name="restSecurityDefinition">paramater definition</param>
        /// <param name="usageLocation">The usage location.</param>
        /// <param name="usageType">Type of the usage.</param>
        public ServiceSecurityUsage(IRestSecurityDefinition restSecurityDefinition, IUsageLocation usageLocation, UsageType usageType)
        {
            _restSecurityDefinition = restSecurityDefinition;
            _usageLocation = usageLocation;
            _usageType = usageType;
        }

        #region IFoundUsage<IServiceSecurityUsageVisitor> Members

        /// <summary>
        /// Accepts the specified visitor for REST service parameter type definition visitations.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public void Accept(IServiceSecurityUsageVisitor visitor)
        {
            try
            {
                visitor.Visit(this);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "[{0}] visiting [{1}]", visitor, this);
                throw;
            }
        }

        /// <summary>
        /// Accepts the specified usage visitor for the IUsageVisitor path.
        /// </summary>
        /// <param name="usageVisitor">The visitor taking in IFoundUsages.</param>
        public void Accept(IUsageVisitor usageVisitor)
        {
            try
            {
                // The cast throws InvalidCastException if the visitor does not also implement
                // IServiceSecurityUsageVisitor.
                Accept((IServiceSecurityUsageVisitor)usageVisitor);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "[{0}] visiting [{1}]", usageVisitor, this);
                throw;
            }
        }
        #endregion

        #region Object Overrides
        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return string.Format("RestSecurityDefinition: {0}, UsageLocation: {1}, UsageType: {2}", RestSecurityDefinition, UsageLocation, UsageType);
        }
        #endregion
    }
}
