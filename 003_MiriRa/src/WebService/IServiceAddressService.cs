using System.Collections.Generic;
using MiriRa.Common;
using MiriRa.Project;

namespace MiriRa.WebService
{
    /// <summary>
    /// Loads, keeps and saves the service addresses of the project's libraries.
    /// </summary>
    public interface IServiceAddressService : IModelDefinitionResourceServiceBase<IServiceAddress>
    {
        IEnumerable<IServiceAddress> RetrieveServiceAddresses();

        IEnumerable<IServiceAddress> RetrieveServiceAddresses(ILibraryDefinition libraryDefinition);
    }
}
