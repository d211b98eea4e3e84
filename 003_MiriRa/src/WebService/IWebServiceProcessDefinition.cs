/*
 * Describes a web service process that is both a service process and a model definition. Its input
 * and output parameter types are each keyed by name in dictionaries, with separate Valid views. It
 * also links to its service reference and its service address process reference.
 */
using System.Collections.Generic;

using MiriRa.Common;
using MiriRa.TypeDefinition;

namespace MiriRa.WebService
{
    public interface IWebServiceProcessDefinition : IServiceProcessDefinition, IModelDefinition
    {
        IDictionary<string, ITypeDefinition> InputParameterTypes { get; }

        bool IsRenravelWebService { get; set; }
        IDictionary<string, ITypeDefinition> OutputParameterTypes { get; }
        IServiceReferenceDefinition ServiceReference { get; set; }
        IDictionary<string, ITypeDefinition> ValidInputParameterTypes { get; }
        IDictionary<string, ITypeDefinition> ValidOutputParameterTypes { get; }

        IServiceAddressProcessReference ServiceAddressProcessReference { get; set; }

        IEnumerable<ITypeDefinition> RetrieveInputOutputParameterTypes();
    }
}
