/*
 * Records one usage of a service process parameter, either as the parameter definition itself or
 * as an expression that contains it, together with where it was found and what kind of usage it
 * is. Both public constructors first run the private one, which sets the definition, location and
 * usage type, and then set exactly one of Parameter or ParameterExpression. Visitors reach it
 * through Accept, which calls back into IParameterUsageVisitor.Visit. There is no Equals override,
 * so instances compare by reference, and a set of found usages keeps two usages of the same
 * parameter as separate entries.
 */
using System;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.WebService;

namespace MiriRa.Refactoring
{
    public class ServiceProcessParameterUsage : IFoundUsage<IParameterUsageVisitor>
    {
        [NotNull]
        public IServiceProcessDefinition ServiceProcessDefinition { get; private set; }
        public bool IsPassive { get; set; }

        /// <summary>
        ///     Parameter expression when the parameter is used in a more complex expression. This will be <see langword="null" />
        ///     if
        ///     <see cref="Parameter" /> is not null.
        /// </summary>
        [CanBeNull]
        public IExpression ParameterExpression { get; private set; }

        /// <summary>
        ///     The parameter if the usage is a direct usage of the parameter.  This will be <see langword="null" /> if
        ///     <see cref="ParameterExpression" /> is not null.
        /// </summary>
        [CanBeNull]
        public IVariableDefinition Parameter { get; private set; }

        public string DisplayName
        {
            get
            {
                // A direct parameter shows as ServiceName.MemberName; for example, service Orders
                // with member Total gives Orders.Total. The cast requires the parameter to be an
                // IBasicVariableDefinition and throws InvalidCastException otherwise.
                if (Parameter != null)
                {
                    return string.Format("{0}.{1}", ServiceProcessDefinition.Name, ((IBasicVariableDefinition) Parameter).MemberName);
                }

                if (ParameterExpression != null)
                {
                    return Convert.ToString(ParameterExpression);
                }

                return ServiceProcessDefinition.QualifiedName;
            }
        }

        public IUsageLocation UsageLocation { get; private set; }

        public UsageType UsageType { get; private set; }

        /// <summary>
        ///     Constructor that takes a parameter definition
        /// </summary>
        /// <param name="serviceProcessDefinition"></param>
        /// <param name="parameter"></param>
        /// <param name="usageLocation"></param>
        /// <param name="usageType"></param>
        public ServiceProcessParameterUsage(
            [NotNull] IServiceProcessDefinition serviceProcessDefinition,
            [NotNull] IVariableDefinition parameter,
            [NotNull] IUsageLocation usageLocation, UsageType usageType)
            : this(serviceProcessDefinition, usageLocation, usageType)
        {
            Guard.NullArgument(parameter, "parameter");

            Parameter = parameter;
        }

        /// <summary>
        ///     Constructor that takes a parameter expression
        /// </summary>
        /// <param name="serviceProcessDefinition"></param>
        /// <param name="parameterExpression"></param>
        /// <param name="usageLocation"></param>
        /// <param name="usageType"></param>
        public ServiceProcessParameterUsage(
            [NotNull] IServiceProcessDefinition serviceProcessDefinition,
            [NotNull] IExpression parameterExpression,
            [NotNull] IUsageLocation usageLocation, UsageType usageType)
            : this(serviceProcessDefinition, usageLocation, usageType)
        {
            Guard.NullArgument(parameterExpression, "parameterExpression");
            
            ParameterExpression = parameterExpression;
        }

        private ServiceProcessParameterUsage(
            [NotNull] IServiceProcessDefinition serviceProcessDefinition, [NotNull] IUsageLocation usageLocation, UsageType usageType)
        {
            Guard.NullArgument(serviceProcessDefinition, "serviceProcessDefinition");
            Guard.NullArgument(usageLocation, "usageLocation");

            ServiceProcessDefinition = serviceProcessDefinition;
            UsageLocation = usageLocation;
            UsageType = usageType;
        }

        public void Accept(IParameterUsageVisitor visitor)
        {
            try
            {
                // A null visitor ends in NullReferenceException. It is logged and rethrown, like
                // any error raised inside the visitor's Visit.
                visitor.Visit(this);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "accepting the visitor [{0}]", visitor);
                throw;
            }
        }

        void IFoundUsage.Accept(IUsageVisitor usageVisitor)
        {
            try
            {
                // A visitor that is not an IParameterUsageVisitor throws InvalidCastException
                // here, and only this catch logs it. An error inside the typed Accept is logged
                // there, logged again here, and then propagates.
                Accept((IParameterUsageVisitor) usageVisitor);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "accepting the visitor [{0}]", usageVisitor);
                throw;
            }
        }

        public override sealed string ToString()
        {
            // Exactly one of ParameterExpression and Parameter is null, and string.Format writes a
            // null argument as an empty string.
            return string.Format(
                "UsageType: {0}, ServiceProcessDefinition: {1}, ParameterExpression: {2}, Parameter: {3}, UsageLocation: {4}",
                UsageType, ServiceProcessDefinition, ParameterExpression, Parameter, UsageLocation);
        }
    }
}
