using System;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Expression;
using MiriRa.ExternalService;
using MiriRa.TypeDefinition;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Class representing the usage of the external process parameter.
    /// </summary>
    public class ExternalProcessParameterUsage : IFoundUsage<IParameterUsageVisitor>
    {
        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ExternalProcessParameterUsage"/> is passive.
        /// </summary>
        /// <value><c>true</c> if passive; otherwise, <c>false</c>.</value>
        public bool IsPassive { get; set; }


        /// <summary>
        /// Gets the display name.
        /// </summary>
        public string DisplayName
        {
            // Exactly one of Parameter and ParameterExpression is set by the public constructors,
            // so the name follows whichever form of usage was recorded; the last branch is reached
            // only if neither was set.
            get
            {
                if (this.Parameter != null)
                {
                    // A usage found on a process node is shown as the process name joined to the
                    // parameter member name with a dot.
                    return $"{this.ExternalProcessDefinition.Name}.{Parameter.MemberName}";
                }
                else if (this.ParameterExpression != null)
                {
                    // Convert.ToString returns an empty string rather than throwing if the
                    // expression is null, though this branch is reached only when it is not.
                    return Convert.ToString(this.ParameterExpression);
                }
                else
                {
                    return this.ExternalProcessDefinition.QualifiedName;
                }
            }
        }

        /// <summary>
        /// Gets the usage location.
        /// </summary>
        public IUsageLocation UsageLocation { get; private set; }

        /// <summary>
        /// Gets the type of usage.
        /// </summary>
        public UsageType UsageType { get; private set; }

        /// <summary>
        /// Gets the external process definition.
        /// </summary>
        public IExternalProcessDefinition ExternalProcessDefinition { get; private set; }

        /// <summary>
        /// Gets the parameter expression.
        /// </summary>
        [CanBeNull]
        public IExpression ParameterExpression { get; private set; }

        /// <summary>
        /// Gets the parameter.
        /// </summary>
        [CanBeNull]
        public IVariableDefinition Parameter { get; private set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalProcessParameterUsage"/> class.
        /// </summary>
        /// <param name="externalProcessDefinition">The external process definition.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="usageLocation">The usage location.</param>
        /// <param name="usageType">Type of the usage.</param>
        public ExternalProcessParameterUsage(
            [NotNull] IExternalProcessDefinition externalProcessDefinition,
            [NotNull] IVariableDefinition parameter,
            [NotNull] IUsageLocation usageLocation,
            UsageType usageType)
            : this(externalProcessDefinition, usageLocation, usageType)
        {
            // The chained constructor has already checked the definition and location, so only the
            // parameter itself is checked here.
            Guard.NullArgument(parameter, nameof(parameter));

            this.Parameter = parameter;
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalProcessParameterUsage"/> class.
        /// </summary>
        /// <param name="externalProcessDefinition">The external process definition.</param>
        /// <param name="parameterExpression">The parameter expression.</param>
        /// <param name="usageLocation">The usage location.</param>
        /// <param name="usageType">Type of the usage.</param>
        public ExternalProcessParameterUsage(
            [NotNull] IExternalProcessDefinition externalProcessDefinition,
            [NotNull] IExpression parameterExpression,
            [NotNull] IUsageLocation usageLocation,
            UsageType usageType)
            : this(externalProcessDefinition, usageLocation, usageType)
        {
            // The chained constructor has already checked the definition and location, so only the
            // expression is checked here.
            Guard.NullArgument(parameterExpression, nameof(parameterExpression));

            this.ParameterExpression = parameterExpression;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalProcessParameterUsage"/> class.
        /// </summary>
        /// <param name="externalProcessDefinition">The external process definition.</param>
        /// <param name="usageLocation">The usage location.</param>
        /// <param name="usageType">Type of the usage.</param>
        private ExternalProcessParameterUsage(
            [NotNull] IExternalProcessDefinition externalProcessDefinition,
            [NotNull] IUsageLocation usageLocation,
            UsageType usageType)
        {
            // Both values are dereferenced later, in DisplayName and by visitors, so a null is
            // rejected at construction rather than failing then.
            Guard.NullArgument(externalProcessDefinition, nameof(externalProcessDefinition));
            Guard.NullArgument(usageLocation, nameof(usageLocation));

            this.ExternalProcessDefinition = externalProcessDefinition;
            this.UsageLocation = usageLocation;
            this.UsageType = usageType;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public void Accept(IParameterUsageVisitor visitor)
        {
            // Any failure in the visitor is logged with the visitor's description and rethrown
            // unchanged, so callers still see the original exception.
            try
            {
                visitor.Visit(this);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "accepting the visitor [{0}]", visitor);
                throw;
            }
        }


        /// <summary>
        /// Accepts the specified usage visitor.
        /// </summary>
        /// <param name="usageVisitor">The usage visitor.</param>
        void IFoundUsage.Accept(IUsageVisitor usageVisitor)
        {
            try
            {
                // The cast throws InvalidCastException if the visitor does not implement
                // IParameterUsageVisitor; that failure is logged here and then rethrown.
                this.Accept((IParameterUsageVisitor)usageVisitor);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "accepting the visitor [{0}]", usageVisitor);
                throw;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Null members are written as empty text by string interpolation, so this is safe to
            // call on either form of usage.
            return $"UsageType: {this.UsageType}, ExternalProcessDefinition: {this.ExternalProcessDefinition}, ParameterExpression: {this.ParameterExpression}, Parameter: {this.Parameter}, UsageLocation: {this.UsageLocation}";
        }

        #endregion Methods
    }
}
