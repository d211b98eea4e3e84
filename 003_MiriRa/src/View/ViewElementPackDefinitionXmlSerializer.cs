/*
 * Converts view element pack definitions to and from an XML document, handing the nested view
 * diagram to an injected diagram serializer and the entity properties and tags to the base
 * serializer. Serialize writes one root element holding the id, optional namespace extension and
 * description, then either a name or a last-known-name and merged-from pair, followed by
 * properties, diagram and tags. Deserialize stores the caller's pack lookup and load context in
 * fields, which the base-class overrides below then read during that call. It builds the object
 * either as a fresh pack or as an extension of an already loaded pack, then fills the diagram,
 * refreshes properties and reads properties and tags. A null result means the pack cannot be
 * finished yet, either because the pack it extends is unprocessed or because its properties are
 * invalid.
 */
namespace MiriRa.View
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    using Renravel.Common;
    using Renravel.Common.Attribute;
    using Renravel.Common.Exception;
    using Renravel.Common.Identifiers;
    using Renravel.Dal.Interface.DataCarrier;
    using Renravel.Dal.Interface.DataCarrier.Project;
    using MiriRa.Common;
    using MiriRa.Entity;
    using MiriRa.Project;
    using MiriRa.TypeDefinition;

    /// <summary>
    /// XmlSerializer for an ViewElementPackDefinition object.
    /// </summary>
    [UsedImplicitly]
    public class ViewElementPackDefinitionXmlSerializer : EntityPropertyContainerXmlSerializer,
                                             IViewElementPackDefinitionXmlSerializer
    {
        /// <summary>
        /// Used in both directions for the single child of the ViewDiagram element.
        /// </summary>
        private readonly IViewDiagramXmlSerializer viewDiagramXmlSerializer;

        /// <summary>
        /// Packs already deserialized, keyed by id; replaced on every Deserialize call and
        /// consulted by CreateObject to find the pack an extension builds on.
        /// </summary>
        private IDictionary<Identifier, IViewElementPackDefinition> elementPackLookup;
        /// <summary>
        /// Null when the three-argument Deserialize overload is used, which makes IsMissingModel
        /// always false and CreateMissingModel always return null.
        /// </summary>
        private ModelLoadContext modelLoadContext;

        /// <inheritdoc />
        public event EventHandler<UnprocessedDependencyEventArgs> UnprocessedDependency;

        /// <summary>
        /// Constructor for ViewElementPackDefinitionXmlSerializer
        /// </summary>
        /// <param name="viewDiagramXmlSerializer">View Diagram Xml Serializer.</param>
        public ViewElementPackDefinitionXmlSerializer(IViewDiagramXmlSerializer viewDiagramXmlSerializer)
        {
            this.viewDiagramXmlSerializer = viewDiagramXmlSerializer;
        }

        #region Serialization

        /// <inheritdoc />
        public XDocument Serialize(IViewElementPackDefinition viewElementPackDefinition)
        {
            // Any failure is logged together with the pack and rethrown with a bare throw, so
            // callers still get the original exception and stack trace.
            try
            {
                var viewElementPackDefinitionElement = new XElement(RenravelXmlNames.ViewElementPackDefinition);

                // Written only when a namespace with a non-empty root exists; CreateObject reads
                // it with OptionalAttribute, so its absence round-trips.
                if (viewElementPackDefinition.Namespace != null && viewElementPackDefinition.Namespace.NamespaceExtensionRoot.IsNotEmpty())
                {
                    viewElementPackDefinitionElement.Add(new XAttribute(RenravelXmlNames.NamespaceExtension,
                                                                        viewElementPackDefinition.Namespace
                                                                                                 .NamespaceExtensionRoot));
                }

                viewElementPackDefinitionElement.Add(new XAttribute(RenravelXmlNames.ElementPackId, viewElementPackDefinition.Id));

                // Extensions write LastKnownName and MergedFrom instead of a name; on reading, a
                // non-empty MergedFrom is what sends CreateObject down the extension path.
                if (viewElementPackDefinition is IExtendedViewElementPackDefinition extendedViewElementPackDefinition)
                {
                    viewElementPackDefinitionElement.Add(new XAttribute(RenravelXmlNames.LastKnownName,
                                                                        extendedViewElementPackDefinition.LastKnownName));

                    viewElementPackDefinitionElement.Add(new XAttribute(RenravelXmlNames.MergedFrom,
                                                                        extendedViewElementPackDefinition.MergedFromId));
                }
                else
                {
                    // A null name is written as an empty string because reading requires the
                    // ElementPackName attribute to be present.
                    viewElementPackDefinitionElement.Add(new XAttribute(RenravelXmlNames.ElementPackName,
                                                                        viewElementPackDefinition.Name ?? string.Empty));
                }

                if (viewElementPackDefinition.Description.IsNotEmpty())
                {
                    viewElementPackDefinitionElement.Add(new XAttribute(RenravelXmlNames.Description,
                                                                        viewElementPackDefinition.Description));
                }

                // Properties always get their own child element, even if empty; Deserialize treats
                // this element as optional.
                var propertiesElement = new XElement(RenravelXmlNames.Properties);
                SerializeEntityProperties(viewElementPackDefinition, propertiesElement);
                viewElementPackDefinitionElement.Add(propertiesElement);

                // The diagram is wrapped in a ViewDiagram element, and Deserialize takes the first
                // child of that wrapper back out.
                viewElementPackDefinitionElement.Add(new XElement(RenravelXmlNames.ViewDiagram,
                                                                  this.viewDiagramXmlSerializer.SerializeModel(
                                                                                                 viewElementPackDefinition.ViewDiagramModel)));

                this.SerializeTags(viewElementPackDefinition, viewElementPackDefinitionElement);

                return new XDocument(viewElementPackDefinitionElement);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,
                                             "serializing view [{0}]",
                                             viewElementPackDefinition);

                throw;
            }
        }

        #endregion

        #region Deserialization

        /// <inheritdoc />
        public IViewElementPackDefinition Deserialize(XDocument serializedViewDefinition,
                                                      IDictionary<Identifier, IViewElementPackDefinition> elementPackLookup,
                                                      LibraryDco libraryDco)
        {
            try
            {
                // Passing a null load context turns off placeholder creation for missing packs, so
                // an unloaded extended pack always becomes an unprocessed dependency.
                return this.Deserialize(serializedViewDefinition, elementPackLookup, libraryDco, null);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "deserializing view definition");

                throw;
            }
        }

        /// <inheritdoc />
        public IViewElementPackDefinition Deserialize(XDocument serializedViewDefinition,
                                                      IDictionary<Identifier, IViewElementPackDefinition> elementPackLookup,
                                                      LibraryDco libraryDco,
                                                      ModelLoadContext modelLoadContext)
        {
            var viewElementPackDefinitionElement = serializedViewDefinition.RequiredElement(RenravelXmlNames.ViewElementPackDefinition);
            // These fields must be set before CreateObject and the property deserialization,
            // because the overrides below read them rather than receiving parameters.
            this.elementPackLookup = elementPackLookup;
            this.modelLoadContext = modelLoadContext;
            // The id is parsed outside the try so the catch block can include it in the log
            // message.
            var id = Identifier.Parse(viewElementPackDefinitionElement.RequiredAttribute(RenravelXmlNames.ElementPackId));
            try
            {
                // Null here means the extended pack is not available yet and UnprocessedDependency
                // has already been raised, so nothing further is read.
                IViewElementPackDefinition viewElementPackDefinition = this.CreateObject(libraryDco, viewElementPackDefinitionElement, id);
                if (viewElementPackDefinition == null)
                {
                    return null;
                }

                // First() throws InvalidOperationException if the ViewDiagram element has no child
                // element.
                var viewDiagramElement = viewElementPackDefinitionElement.RequiredElement(RenravelXmlNames.ViewDiagram).Elements().First();
                viewElementPackDefinition.ViewDiagramModel = this.viewDiagramXmlSerializer.DeserializeModel(viewDiagramElement, viewElementPackDefinition, "ElementPack");

                // Refresh the compiled properties now that the types in the pack are fully deserialized (e.g. Property types
                // could be needed after the deserialization of elementpack involves)
                if (viewElementPackDefinition is IExtendedViewElementPackDefinition extendedViewElementPackDefinition)
                {
                    // This runs after the diagram is set because compiled properties can depend on
                    // types that only exist once the diagram is deserialized.
                    extendedViewElementPackDefinition.RefreshProperties();
                }

                bool isValid;
                var propertiesElement = viewElementPackDefinitionElement.Element(RenravelXmlNames.Properties);
                if (propertiesElement != null)
                {
                    // Invalid properties produce a null result instead of a partially loaded pack,
                    // and tags are then not read.
                    this.DeserializeEntityProperties(propertiesElement, viewElementPackDefinition, out isValid);
                    if (!isValid)
                    {
                        return null;
                    }
                }

                this.DeserializeTags(viewElementPackDefinitionElement, viewElementPackDefinition);

                return viewElementPackDefinition;
            }
            catch (Exception exception)
            {
                // Attribute returns null when the attribute is absent, so reading Value would
                // throw; both reads go through ExceptionLogger.Try while handling the original
                // exception.
                string viewElementPackName = ExceptionLogger.Try(() => viewElementPackDefinitionElement
                                                                     .Attribute(RenravelXmlNames.ElementPackName).Value);
                string namespaceExtension = ExceptionLogger.Try(() => viewElementPackDefinitionElement
                                                                    .Attribute(RenravelXmlNames.NamespaceExtension).Value);
                ExceptionLogger.LogException(exception,
                                             "deserializing view [Name: [{0}], ID: [{1}], Library: [{2}], NamespaceExtension: [{3}]]",
                                             viewElementPackName, id, libraryDco.Name, namespaceExtension);
                throw;
            }
        }

        /// <inheritdoc />
        public Identifier GetMergedFromId(ModelDefinitionDco elementPackDco)
        {
            try
            {
                // Reads MergedFrom straight from the root of the stored XML without building the
                // pack; an absent or empty attribute gives null, meaning the pack is not an
                // extension.
                var rawMergedFrom = elementPackDco.ModelDefinitionXml.Root.OptionalAttribute(RenravelXmlNames.MergedFrom);
                return rawMergedFrom.IsEmpty() ? null : Identifier.Parse(rawMergedFrom);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,
                                             "getting extension MergedFrom ID for {0}",
                                             elementPackDco);
                throw;
            }
        }
        #endregion

        #region Implementation of EntityPropertyContainerXmlSerializer

        /// <inheritdoc />
        protected override void OnUnprocessedDependency(UnprocessedDependencyEventArgs eventArgs)
        {
            // Raised only when a handler is subscribed; CreateObject calls this when the extended
            // pack has not been deserialized yet.
            this.UnprocessedDependency?.Invoke(this, eventArgs);
        }

        /// <inheritdoc />
        protected override IModelDefinition CreateMissingModel(Identifier modelId,
                                                                   LibraryDco libraryDco,
                                                                   IModelDefinition baseModelDefinition)
        {
            // Without a load context no placeholder is created and null is returned.
            IViewElementPackDefinition missingElementPack = null;
            if (this.modelLoadContext != null)
            {
                missingElementPack = ViewElementPackDefinitionService.Current.CreateMissingElementPack(modelId, libraryDco, baseModelDefinition);
            }

            return missingElementPack;
        }

        /// <inheritdoc />
        protected override void VerifyModelIsKnown(Identifier modelId,
                                                   string context,
                                                   string processingModel)
        {
            // Throws only when a load context exists and does not know the id; with no context
            // every id counts as known.
            if (IsMissingModel(modelId))
            {
                throw new MissingDependencyException(modelId,
                                                     $"Cannot find an model with the ID {modelId} ({context}) while processing {processingModel}");
            }
        }

        /// <inheritdoc />
        protected override bool IsMissingModel(Identifier modelId)
        {
            var isMissingElementPack = false;
            // Both conditions must hold, so a null context always reports the model as present.
            if (this.modelLoadContext != null && !this.modelLoadContext.IsKnownModel(modelId))
            {
                isMissingElementPack = true;
            }

            return isMissingElementPack;
        }

        protected override bool AddChildEntityProperty(IPropertiesProviderModelDefinition currentModelDefinition,
                                                       string propertyName,
                                                       Identifier identifier,
                                                       Identifier childEntityId,
                                                       bool isList,
                                                       bool isOverride,
                                                       OverrideMapping overrideMapping)
        {
            // Views have no child entity properties; if the base class reaches this, the exception
            // passes through Deserialize's catch, where it is logged and rethrown.
            throw new NotSupportedException("Child entity properties are not supported on views.");
        }
        #endregion

        /// <summary>
        /// Returns a new pack or an extension of an existing one, or null when the extended pack
        /// must be loaded first.
        /// </summary>
        private IViewElementPackDefinition CreateObject(
            LibraryDco libraryDco,
            XElement viewElementPackDefinitionElement,
            Identifier id)
        {
            IViewElementPackDefinition viewElementPackDefinition;

            // The namespace extension is optional, so a pack without the attribute still gets a
            // NamespaceInfo for its library.
            var namespaceInfo = new NamespaceInfo(viewElementPackDefinitionElement.OptionalAttribute(RenravelXmlNames.NamespaceExtension),
                                                  new LazyLibraryDefinition(libraryDco),
                                                  ModelType.ViewElementPack);

            var extensionId = viewElementPackDefinitionElement.OptionalAttribute(RenravelXmlNames.MergedFrom);
            // No MergedFrom means a standalone pack, given its own EntityDefinition with the same
            // name, id, library and namespace.
            if (extensionId.IsEmpty())
            {
                var elementPackName = viewElementPackDefinitionElement.RequiredAttribute(RenravelXmlNames.ElementPackName);
                var entityDefinition = new EntityDefinition(elementPackName, id, libraryDco, namespaceInfo);
                viewElementPackDefinition = new ViewElementPackDefinition(elementPackName, id, entityDefinition, libraryDco, namespaceInfo)
                {
                    Description = viewElementPackDefinitionElement.OptionalAttribute(RenravelXmlNames.Description)
                };
            }
            else
            {
                var extendedElementPackId = Identifier.Parse(extensionId);
                // On a lookup miss, a pack the context still knows (or any pack when there is no
                // context) is reported as unprocessed and null is returned so the caller can retry
                // later. Only a pack the context does not know gets a placeholder, created in a
                // fallback library.
                if (!this.elementPackLookup.TryGetValue(extendedElementPackId, out var extendedElementPack))
                {
                    // The extended pack needs to already be deserialised
                    if (!this.IsMissingModel(extendedElementPackId))
                    {
                        this.OnUnprocessedDependency(new UnprocessedDependencyEventArgs("extended element pack", Convert.ToString(extendedElementPackId)));
                        return null;
                    }

                    var extendedLibraryDco = this.GetMissingModelLibrary(libraryDco);
                    // The placeholder comes from CreateMissingModel and is cast with as, so a
                    // non-pack result becomes null.
                    extendedElementPack = this.CreateMissingModel(extendedElementPackId, extendedLibraryDco, null) as IViewElementPackDefinition;
                }

                var lastKnownName = viewElementPackDefinitionElement.RequiredAttribute(RenravelXmlNames.LastKnownName);
                // The extension is created by the extended pack itself, under the stored last
                // known name but with this document's id, library and namespace.
                viewElementPackDefinition = extendedElementPack.CreateExtension(lastKnownName, id, libraryDco, namespaceInfo);
                viewElementPackDefinition.Description = viewElementPackDefinitionElement.OptionalAttribute(RenravelXmlNames.Description);
            }

            return viewElementPackDefinition;
        }

        /// <summary>
        /// Picks the library for a placeholder pack: the first library this one depends on if the
        /// context lists it, otherwise the first listed library with a different id. For example,
        /// library B depending on [A, C] gives A if present; without A it gives the first library
        /// that is not B. Returns null without a context or when nothing matches.
        /// </summary>
        private LibraryDco GetMissingModelLibrary(LibraryDco libraryDco)
        {
            LibraryDco missingModelLibraryDco = null;

            if (this.modelLoadContext != null)
            {
                // Only the first dependency is tried; later entries are ignored even if the first
                // is not among the context's libraries.
                var dependentUponLibraryId = libraryDco.DependentUponLibraryIds.FirstOrDefault();
                if (dependentUponLibraryId != null)
                {
                    missingModelLibraryDco = this.modelLoadContext.AllLibraries
                            .FirstOrDefault(currentLibraryDco => Equals(currentLibraryDco.Id, dependentUponLibraryId));
                }

                if (missingModelLibraryDco == null)
                {
                    missingModelLibraryDco = this.modelLoadContext.AllLibraries
                        .FirstOrDefault(currentLibraryDco => !Equals(currentLibraryDco.Id, libraryDco.Id));
                }
            }

            return missingModelLibraryDco;
        }
    }
}
