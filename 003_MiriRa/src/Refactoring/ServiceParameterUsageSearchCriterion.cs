/*
 * Describes one parameter, by name, of one service process definition, and decides whether a
 * reference found during a usage search points at it. The type-based IsMatch resolves the
 * containing type to its model and passes it to the definition-based IsMatch. That method compares
 * the parameter name, the location kind and the service process id. A true result is always
 * reported as a Reference usage.
 */
using System;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.TypeDefinition;
using MiriRa.WebService;

namespace MiriRa.Refactoring
{
    public class ServiceParameterUsageSearchCriterion : SearchCriterion
    {
        [CanBeNull] private readonly Identifier parameterModelId_;
        [NotNull] private readonly string parameterName_;
        [NotNull] private readonly IServiceProcessDefinition serviceProcessToFind_;

        [NotNull]
        public IServiceProcessDefinition ServiceProcessToFind
        {
            get { return serviceProcessToFind_; }
        }

        public ServiceParameterUsageSearchCriterion(
            [NotNull] IServiceProcessDefinition serviceProcessToFind, [NotNull] string parameterName, Identifier parameterId)
        {
            Guard.NullArgument(serviceProcessToFind, "serviceProcessToFind");
            Guard.EmptyArgument(parameterName, "parameterName");

            serviceProcessToFind_ = serviceProcessToFind;
            parameterName_ = parameterName;
            parameterModelId_ = parameterId;
        }

        public bool IsMatch([NotNull] IServiceProcessDefinition serviceProcessDefinition,
            [NotNull] string parameterName, [NotNull] ITypeDefinition parameterType, UsageLocationType usageLocationType, out UsageType usageType)
        {
            try
            {
                Guard.NullArgument(serviceProcessDefinition, "serviceProcessDefinition");
                Guard.NullArgument(parameterName, "parameterName");
                Guard.NullArgument(parameterType, "parameterType");

                // Callers must rely on the return value. usageType becomes Reference as soon as
                // the name and location agree, so a false result for a different service id still
                // comes back with Reference. Any other mismatch leaves None. For a criterion on
                // parameter x of service S: x on S at a process node gives true and Reference. x
                // on another service gives false and Reference. x at any other location type gives
                // false and None.
                usageType = UsageType.None;

                if (parameterName == parameterName_
                     && usageLocationType == UsageLocationType.ProcessNode)
                {
                    usageType = UsageType.Reference;

                    // have to ensure returned match is for the correct id
                    return parameterName == parameterName_
                           && serviceProcessDefinition.Id == serviceProcessToFind_.Id;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(
                    ex, "determining if [{0}] on [{1}] is a match", parameterName, serviceProcessDefinition);
                throw;
            }
        }

        public bool IsMatch([NotNull] ITypeDefinition parameterContainerType,
            [NotNull] string parameterName, [NotNull] ITypeDefinition parameterType, UsageLocationType usageLocationType, out UsageType usageType)
        {
            try
            {
                Guard.NullArgument(parameterContainerType, "parameterContainerType");
                Guard.NullArgument(parameterName, "parameterName");
                Guard.NullArgument(parameterType, "parameterType");

                // The primary part of the type's id is resolved to its model. When that model is
                // not a service process definition, the result is false and usageType stays None.
                var serviceProcessDefinition =
                    Identifier.ExtractPrimaryIdentifier(parameterContainerType.Id).FindModelById() as IServiceProcessDefinition;

                usageType = UsageType.None;

                return serviceProcessDefinition != null && IsMatch(serviceProcessDefinition, parameterName, parameterType, usageLocationType, out usageType);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(
                    ex, "determining if [{0}] on [{1}] is a match", parameterName, parameterContainerType);
                throw;
            }
        }

        public override sealed string ToString()
        {
            return string.Format("ServiceProcessDefinition: {0}, ParameterName: {1}", serviceProcessToFind_, parameterName_);
        }
    }
}
