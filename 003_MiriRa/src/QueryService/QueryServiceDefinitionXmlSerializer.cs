using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Project;
using MiriRa.TypeDefinition;

namespace MiriRa.QueryService
{
  /// <summary>
  /// XML serializer for converting query services to XML and vice versa.
  /// </summary>
  public class QueryServiceDefinitionXmlSerializer : EntityPropertyContainerXmlSerializer, IQueryServiceDefinitionXmlSerializer
  {
    #region Interface IQueryServiceDefinitionXmlSerializer

    /// <inheritdoc />
    [MethodImpl(MethodImplOptions.NoInlining)]
    public IQueryServiceDefinition Deserialize(XDocument serializedQueryServiceDefinition, LibraryDco libraryDco)
    {
      try
      {
        // Passing a null load context turns off missing-model checks, because IsMissingModel then
        // always returns false and CreateMissingModel always returns null.
        return Deserialize(serializedQueryServiceDefinition, libraryDco, null);
      }
      catch (Exception e)
      {
        ExceptionLogger.LogException(e, "deserializing query service definition");
        throw;
      }
    }

    /// <inheritdoc cref="IQueryServiceDefinitionXmlSerializer"/>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public IQueryServiceDefinition Deserialize(XDocument serializedQueryServiceDefinition, LibraryDco libraryDco, ModelLoadContext modelLoadContext)
    {
      XElement rootElement=serializedQueryServiceDefinition.RequiredElement("QueryServiceDefinition");

      // This is stored in a field before the properties are deserialized, because the overrides
      // below read it during that step. That makes one instance unsafe to share between concurrent
      // loads.
      modelLoadContext_=modelLoadContext;

      Identifier queryServiceId=Identifier.Parse(rootElement.RequiredAttribute("QueryServiceId"));
      string queryServiceName=rootElement.RequiredAttribute("QueryName");

      string namespaceExtension=rootElement.OptionalAttribute("NamespaceExtension");
      // A missing NamespaceExtension attribute reaches NamespaceInfo as null.
      var qsNamespace=new NamespaceInfo(namespaceExtension, new LazyLibraryDefinition(libraryDco), ModelType.QueryService);
      try
      {
        //
        // The entity definition needs to be created first as it is a dependent item and must 
        // be resident in the unknown models if dependency checks are to work.
        //

        var definition=new QueryServiceEntityDefinition(queryServiceName, queryServiceId, libraryDco, qsNamespace);
        // The entity definition built just above is passed in here, so it has to exist before the
        // query service is constructed.
        var qs=new QueryServiceDefinition(queryServiceName, queryServiceId, definition, libraryDco, qsNamespace);

        // (Optional) description.
        qs.Description = rootElement.OptionalAttribute("Description");

        // (Optional) properties and child entities (specific to the entity type)

        bool allPropertiesValid;

        // A missing Properties element is allowed and leaves the definition with no properties.
        // Only an element that is present can make the load return null.
        XElement propertiesElement=rootElement.Element("Properties");
        if (propertiesElement!=null)
        {
          DeserializeEntityProperties(propertiesElement, qs, out allPropertiesValid);

          if (!allPropertiesValid)
          {
            // When not all properties are valid it is likely that a referenced
            // entity has been deleted and a new one created with the same identifier.
            // This is legal. As the new entity validates when the XML is re-loaded,
            // we throw away this one and hope the new one loads OK. The ALDENOR will
            // recognise that the model is stale and will load the new one, and
            // everything will then be OK.
            return null;
          }
        }

        // The query (required)

        string cDataValue;
        // The Query element must exist, but if it has no CDATA content, Query keeps whatever value
        // the constructor gave it.
        if (rootElement.RequiredElement("Query").TryGetCDataValue(out cDataValue))
        {
          qs.Query=cDataValue;
        }

        // Tag (optional)
        DeserializeTags(rootElement, qs);

        return qs;
      }
      catch (Exception e)
      {
        // The name, ID and namespace extension are logged so that the failing file can be
        // identified. The exception is then rethrown unchanged.
        ExceptionLogger.LogException(e, "deserializing query service definition [Name: [{0}], ID: [{1}], NamespaceExtension: [{2}]]", queryServiceName, queryServiceId, namespaceExtension);
        throw;
      }
    }

    /// <summary>
    /// Serializes the specified Query Service object to an XML document.
    /// </summary>
    /// <param name="queryServiceDefinition">Query Service object to serialize.</param>
    /// <returns>Serialized Query Service object.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public XDocument Serialize(IQueryServiceDefinition queryServiceDefinition)
    {
      try
      {
        // Serializing query service definition in the following form:
        /*
          <QueryServiceDefinition QueryName="Query of backlog by iteration" NamespaceExtension="Examples.Queries" QueryServiceId="88978bcd-2a90-4320-9a3a-7b535253f130">
            <Properties />
            <Query><![CDATA[
        WITH  
           something_here_to_prevent_generated_SQL_being_formatted_in_another_code_editor
        ]]></Query>
          </QueryServiceDefinition>
        */

        var rootElement=new XElement("QueryServiceDefinition");

        rootElement.Add(new XAttribute("QueryName", queryServiceDefinition.Name ?? string.Empty));
        // The NamespaceExtension attribute is written only when it is non-empty, which matches the
        // optional read in Deserialize.
        if (queryServiceDefinition.Namespace!=null && queryServiceDefinition.Namespace.NamespaceExtensionRoot.IsNotEmpty())
        {
          rootElement.Add(new XAttribute("NamespaceExtension", queryServiceDefinition.Namespace.NamespaceExtensionRoot));
        }
        // QueryServiceId is written here because Deserialize requires it and parses it back with
        // Identifier.Parse.
        rootElement.Add(new XAttribute("QueryServiceId", queryServiceDefinition.Id));
        if (queryServiceDefinition.Description.IsNotEmpty())
          rootElement.Add(new XAttribute("Description", queryServiceDefinition.Description));

        // Save properties and child entities (specific to the entity type)
        var propertiesElement=new XElement("Properties");
        // Properties is always written, even when it is empty, so a round trip always produces the
        // element.
        SerializeEntityProperties(queryServiceDefinition, propertiesElement);
        rootElement.Add(propertiesElement);

        // The query
        var queryElement=new XElement("Query");
        // The query goes into a CDATA section so that SQL characters such as < and & are kept
        // verbatim. TryGetCDataValue reads it back on load.
        queryElement.Add(new XCData(queryServiceDefinition.Query));
        rootElement.Add(queryElement);

        // (Optional) tags
        SerializeTags(queryServiceDefinition, rootElement);

        return new XDocument(
            rootElement);
      }
      catch (Exception e)
      {
        ExceptionLogger.LogException(e, "serializing query service [{0}]", queryServiceDefinition);
        throw;
      }
    }

    #endregion

    /// <inheritdoc />
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnUnprocessedDependency(UnprocessedDependencyEventArgs eventArgs)
    {
      // Not applicable for query service.
    }

    /// <inheritdoc />
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void VerifyModelIsKnown(Identifier modelId, string context, [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="2", Justification="ToString() will validate the state")] string processingModel)
    {
      // Without a load context this never throws, because IsMissingModel is always false.
      if (IsMissingModel(modelId))
        throw new Renravel.Common.Exception.MissingDependencyException(modelId, "Cannot find an model with the ID "+modelId+" ("+context+") while processing "+processingModel);
    }

    /// <inheritdoc />
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override bool IsMissingModel(Identifier modelId)
    {
      // When there is no load context, every model is treated as present.
      bool result=false;
      if (modelLoadContext_!=null)
      {
        if (!modelLoadContext_.IsKnownModel(modelId))
        {
          result=true;
        }
      }
      return result;
    }

    /// <inheritdoc />
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override IModelDefinition CreateMissingModel(Identifier modelId, LibraryDco libraryDco, IModelDefinition baseModelDefinition)
    {
      IQueryServiceDefinition missing=null;

      if (modelLoadContext_!=null)
      {
        // Query Service is different to other entities because  it does not automatically descend from another query.
        missing=QueryServiceDefinitionService.Current.CreateMissingQueryService(modelId, libraryDco);
      }

      return missing;
    }

    /// <inheritdoc />
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override bool AddChildEntityProperty(IPropertiesProviderModelDefinition currentModelDefinition, string propertyName, Identifier propertyId, Identifier childEntityId, bool isList, bool isOverride, OverrideMapping overrideMapping)
    {
      // Query services have no child entity properties, so any XML that declares one fails the
      // load.
      throw new NotSupportedException("Child entity properties are not supported on queries.");
    }

    #region Fields

    ModelLoadContext modelLoadContext_;

    #endregion
  }
}
