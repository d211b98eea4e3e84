/*
 * Splits the service for models that own process properties into two parts. The untyped part
 * checks for duplicate processes and whether a process graph is available. The generic part joins
 * it to the typed model definition service. Callers can use the two checks through the untyped
 * interface without naming the model type.
 */
#region

using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.Project;

#endregion

namespace MiriRa.Common
{
    public interface IPropertiesProviderModelDefinitionServiceBase
    {
        bool IsDuplicateProcess(IProcessDefinition processDefinition, IOperatingContext operatingContext);

        bool IsProcessGraphAvailable(ProcessEntityDefinitionProperty processProperty,
            IOperatingContext operatingContext, IProjectDefinition projectDefinition);
    }
}

namespace MiriRa.Common
{
    /// <summary>
    /// The service of a model type whose definitions own process properties.
    /// </summary>
    public interface IPropertiesProviderModelDefinitionServiceBase<TModelDefinition> : IModelDefinitionServiceBase<TModelDefinition>, IPropertiesProviderModelDefinitionServiceBase
        where TModelDefinition : class, IModelDefinition
    {
    }
}
