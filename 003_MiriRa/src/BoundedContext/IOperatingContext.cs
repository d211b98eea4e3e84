/*
 * Declares the operating context that other services receive to decide which model items belong to
 * the current scope. It has two families of members: CanInclude overloads answer yes or no for a
 * single item, and Filter overloads take a sequence and return a sequence of the same element
 * type. The covered kinds include entities, type definitions, processes, SOAP, REST and gRPC
 * service processes, locales, themes, change logs and external references. Overloads are chosen by
 * static type, so an item whose static type is a base interface goes to that interface's overload
 * even if its runtime type has a more specific one.
 */
using System.Collections.Generic;
using MiriRa.Change;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.ExternalService;
using MiriRa.Localization;
using MiriRa.Process;
using MiriRa.QueryService;
using MiriRa.TypeDefinition;
using MiriRa.View;
using MiriRa.WebService;

namespace MiriRa.BoundedContext
{
  public interface IOperatingContext
  {
    #region Methods

    /// <summary>
    /// There is one CanInclude overload per item kind, so adding a kind means adding an overload
    /// here and in every implementation.
    /// </summary>
    bool CanInclude(IEntityDefinition entityDefinition);

    bool CanInclude(ITypeDefinition typeDefinition);

    bool CanInclude(ThemeResource themeResource);

    bool CanInclude(IProcessDefinition processDefinition);

    bool CanInclude(IServiceReferenceDefinition serviceReferenceDefinition);

    bool CanInclude(IChangeLog changeLog);

    /// <summary>
    /// View element compatibility and query services have a CanInclude overload but no Filter
    /// overload, so sequences of them must be checked item by item.
    /// </summary>
    bool CanInclude(IViewElementCompatibility viewElementCompatibility);

    bool CanInclude(IQueryServiceDefinition queryService);

    bool CanInclude(IDataTransferDefinition dataTransfer);

    bool CanInclude(ISoapServiceProcessDefinition serviceProcessDefinition);

    bool CanInclude(IRestServiceProcessDefinition restServiceProcessDefinition);

    bool CanInclude(IGrpcServiceProcessDefinition grpcServiceProcessDefinition);

    bool CanInclude(IModelDefinition modelDefinition);

    bool CanInclude(ILocaleDefinition localeDefinition);

    bool CanInclude(IExternalReferenceDefinition externalReferenceDefinition);

    bool CanInclude(IExternalProcessDefinition externalProcessDefinition);

    bool CanInclude(IExternalReferenceResource externalReferenceResource);

    bool CanInclude(IServiceAddress serviceAddress);

    /// <summary>
    /// Each Filter overload returns IEnumerable of the input's element type, and the interface does
    /// not say whether the result is materialized.
    /// </summary>
    IEnumerable<IEntityDefinition> Filter(IEnumerable<IEntityDefinition> entityDefinitions);

    IEnumerable<ISoapServiceProcessDefinition> Filter(IEnumerable<ISoapServiceProcessDefinition> serviceProcessDefinitions);

    IEnumerable<IDataTransferDefinition> Filter(IEnumerable<IDataTransferDefinition> dataTransferDefinitions);

    IEnumerable<IRestServiceProcessDefinition> Filter(IEnumerable<IRestServiceProcessDefinition> restServiceProcessDefinitions);

    IEnumerable<IGrpcServiceProcessDefinition> Filter(IEnumerable<IGrpcServiceProcessDefinition> grpcServiceProcessDefinitions);

    IEnumerable<ITypeDefinition> Filter(IEnumerable<ITypeDefinition> typeDefinitions);

    IEnumerable<IProcessDefinition> Filter(IEnumerable<IProcessDefinition> processDefinitions);

    IEnumerable<IModelDefinition> Filter(IEnumerable<IModelDefinition> modelDefinitions);

    /// <summary>
    /// This Filter overload for model definition resources has no matching CanInclude overload.
    /// </summary>
    IEnumerable<IModelDefinitionResource> Filter(IEnumerable<IModelDefinitionResource> modelDefinitionResources);

    IEnumerable<IChangeLog> Filter(IEnumerable<IChangeLog> changeHistories);

    IEnumerable<ILocaleDefinition> Filter(IEnumerable<ILocaleDefinition> localeDefinitions);

    IEnumerable<ThemeResource> Filter(IEnumerable<ThemeResource> themeResources);

    IEnumerable<IExternalProcessDefinition> Filter(IEnumerable<IExternalProcessDefinition> externalProcessDefinitions);

    IEnumerable<IExternalReferenceDefinition> Filter(IEnumerable<IExternalReferenceDefinition> externalReferenceDefinitions);

    IEnumerable<IServiceReferenceDefinition> Filter(IEnumerable<IServiceReferenceDefinition> serviceReferenceDefinitions);

    IEnumerable<IExternalReferenceResource> Filter(IEnumerable<IExternalReferenceResource> externalReferenceResources);

    IEnumerable<IServiceAddress> Filter(IEnumerable<IServiceAddress> serviceAddresses);

    #endregion
  }
}
