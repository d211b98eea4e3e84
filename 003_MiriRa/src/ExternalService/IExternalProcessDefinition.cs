/*
 * Process definition whose behaviour is a method named by a namespace, a class and a method name,
 * reached through an external reference definition. Through IParametersProviderModelDefinition it
 * also provides a typed collection of external process parameters.
 */
#region

using Renravel.Common;
using Renravel.Common.Attribute;
using MiriRa.Common;
using MiriRa.BoundedContext;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using MiriRa.WebService;
using MiriRa.WebService.Interface;

#endregion

namespace MiriRa.ExternalService
{
    /// <summary>
    /// The attribute ties this interface to the ExternalProcess model type.
    /// </summary>
    [ModelTypeAssociation(ModelType.ExternalProcess)]
    public interface IExternalProcessDefinition : IServiceProcessDefinition, IParametersProviderModelDefinition<ExternalProcessParameterCollection, ExternalProcessParameter>
    {
        string ExternalClassName { get; set; }

        string ExternalMethodName { get; set; }

        string ExternalNamespace { get; set; }

        IExternalReferenceDefinition ExternalReference { get; set; }
    }
}
