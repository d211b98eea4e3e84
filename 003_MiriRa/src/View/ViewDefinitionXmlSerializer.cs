/*
 * Converts a view definition to and from an XML document rooted at a ViewDefinition element.
 * Serialize writes the view's name, group, namespace extension, ID and display flags as
 * attributes, then a Properties element, a Regions element with one Region per view region, and
 * the tags. Diagram nodes and region diagrams are handled by the two injected serializers.
 * Deserialize reads the same layout back and fills regions that the new ViewDefinition already
 * holds by matching their names. The load context passed to Deserialize is kept in a field, and it
 * controls how the overridden missing-model hooks behave while entity properties are read.
 */
namespace MiriRa.View
{
    using Renravel.Common;
    using System;
    using System.Xml.Linq;
    using System.Linq;
    using Common;
    using Renravel.Common.Attribute;
    using Renravel.Common.Exception;
    using Renravel.Common.Identifiers;
    using Renravel.Common.Utility;
    using Configuration;
    using Renravel.Dal.Interface.DataCarrier.Project;
    using Entity;
    using Project;
    using StringExtensions = System.StringExtensions;
    using TypeDefinition;

    /// <summary>
    /// Serializes and deserializes a view definition.
    /// </summary>
    [UsedImplicitly]
    public class ViewDefinitionXmlSerializer : EntityPropertyContainerXmlSerializer, IViewDefinitionXmlSerializer
    {
        /// <summary>
        /// Serializer for the view diagram nodes.
        /// </summary>
        private readonly IViewDiagramNodeXmlSerializer nodeXmlSerializer;

        /// <summary>
        /// Writes and reads each region's diagram model, which sits under that region's ViewDiagram
        /// element.
        /// </summary>
        private readonly IViewDiagramXmlSerializer viewDiagramXmlSerializer;

        /// <summary>
        /// Additional infomration about the loading.
        /// </summary>
        private ModelLoadContext modelLoadContext;

        /// <summary>
        /// Both collaborators are supplied from outside and kept for the serializer's lifetime; all
        /// region content is serialized and read through them.
        /// </summary>
        public ViewDefinitionXmlSerializer(IViewDiagramXmlSerializer viewDiagramXmlSerializer, IViewDiagramNodeXmlSerializer nodeXmlSerializer)
        {
            this.viewDiagramXmlSerializer = viewDiagramXmlSerializer;
            this.nodeXmlSerializer = nodeXmlSerializer;
        }

        #region IViewDefinitionXmlSerializer implementation

        /// <summary>
        /// Serializes the view definition into XML.
        /// </summary>
        public XDocument Serialize(IViewDefinition viewDefinition)
        {
            // Any failure is logged with the view and rethrown with a bare throw, so callers still
            // see the original exception and stack trace.
            try
            {
                // Get the view element container definition properties.
                ViewDefinitionProperties viewDefinitionProperties = viewDefinition.ViewDefinitionProperties;

                // Create the root element.
                XElement viewDefinitionElement = new XElement("ViewDefinition");

                // Create attributes.
                viewDefinitionElement.Add(new XAttribute("ViewName", viewDefinition.Name ?? string.Empty));

                // Title, Description and Color are written only when non-empty, so empty values
                // leave no attribute; Deserialize reads all three as optional.
                if (StringExtensions.IsNotEmpty(viewDefinitionProperties.Title))
                {
                    viewDefinitionElement.Add(new XAttribute("Title", viewDefinitionProperties.Title));
                }
            
                // ViewName and GroupName fall back to an empty string, so both attributes are
                // always present; on load ViewName is required and GroupName defaults to empty.
                viewDefinitionElement.Add(new XAttribute("GroupName", viewDefinition.GroupName ?? string.Empty));

                // Only serialize the namespace extensions.  The namespace is determined by
                // virtue of where it is loaded from.
                if (viewDefinition.Namespace != null && (StringExtensions.IsNotEmpty(viewDefinition.Namespace.NamespaceExtensionRoot)))
                {
                    viewDefinitionElement.Add(new XAttribute("NamespaceExtension", viewDefinition.Namespace.NamespaceExtensionRoot));
                }

                // The ID is required on load and is read back with Identifier.Parse.
                viewDefinitionElement.Add(new XAttribute("ViewId", viewDefinition.Id));
                
                // The five flags are always written as XML booleans; on load each is optional and
                // defaults to false, so a document lacking one reads it as false.
                viewDefinitionElement.Add(new XAttribute("IsDefaultView", viewDefinitionProperties.IsDefaultView));
                viewDefinitionElement.Add(new XAttribute("IsSecurityDisabled", viewDefinitionProperties.IsSecurityDisabled));
                viewDefinitionElement.Add(new XAttribute("IsTransparent", viewDefinitionProperties.IsTransparent));
                viewDefinitionElement.Add(new XAttribute("IsPrintable", viewDefinitionProperties.IsPrintable));
                viewDefinitionElement.Add(new XAttribute("IsModal", viewDefinitionProperties.IsModal));
                
                // Modal sizing is written only for a modal view with a non-empty ModalSize; height
                // and width follow only when IsModalSizeCustom is set, each only when not null.
                // Deserialize reads them under the same modal and custom-size conditions.
                if (viewDefinition.ViewDefinitionProperties.IsModal && StringExtensions.IsNotEmpty(viewDefinition.ViewDefinitionProperties.ModalSize))
                {
                    viewDefinitionElement.Add(new XAttribute("ModalSize", viewDefinition.ViewDefinitionProperties.ModalSize));

                    if (viewDefinition.ViewDefinitionProperties.IsModalSizeCustom)
                    {
                        if (viewDefinition.ViewDefinitionProperties.ModalHeight != null)
                        {
                            viewDefinitionElement.Add(new XAttribute("ModalHeight", viewDefinition.ViewDefinitionProperties.ModalHeight));
                        }

                        if (viewDefinition.ViewDefinitionProperties.ModalWidth != null)
                        {
                            viewDefinitionElement.Add(new XAttribute("ModalWidth", viewDefinition.ViewDefinitionProperties.ModalWidth));
                        }
                    }
                }

                if (!StringExtensions.IsEmpty(viewDefinition.Description))
                {
                    viewDefinitionElement.Add(new XAttribute("Description", viewDefinition.Description));
                }
                
                if (!StringExtensions.IsEmpty(viewDefinitionProperties.Color))
                {
                    viewDefinitionElement.Add(new XAttribute("Color", viewDefinitionProperties.Color));
                }

                // Create the properties subelement.
                XElement propertiesElement = new XElement("Properties");

                // Serialize each of the element's properties.
                this.SerializeEntityProperties(viewDefinition, propertiesElement);
                
                viewDefinitionElement.Add(propertiesElement);

                // Create the regions subelement.
                XElement regionsElement = new XElement("Regions");

                // The Regions element is attached before it is filled; XElement holds it by
                // reference, so regions added in the loop still appear in the output, placed after
                // Properties.
                viewDefinitionElement.Add(regionsElement);

                foreach (ViewDefinitionRegion definitionRegion in viewDefinition.ViewDefinitionRegions)
                {
                    // Create a region subelement.
                    XElement regionElement = new XElement("Region", new XAttribute("Name", definitionRegion.RegionName));
                    // Each Region holds its field property values first, then a ViewDiagram
                    // wrapper whose first child element is what Deserialize passes to the diagram
                    // serializer.
                    regionElement.Add(this.nodeXmlSerializer.SerializeFieldPropertyValues(definitionRegion));

                    regionElement.Add(new XElement("ViewDiagram", this.viewDiagramXmlSerializer.SerializeModel(definitionRegion.ViewDiagramModel)));

                    regionsElement.Add(regionElement);
                }

                // Tags are written after the regions, and Deserialize also reads them last.
                this.SerializeTags(viewDefinition, viewDefinitionElement);
                
                // Return the document.
                return new XDocument(viewDefinitionElement);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "serializing view [{0}]", viewDefinition);

                throw;
            }
        }

        /// <summary>
        /// Deserializes the view definition.
        /// </summary>
        public IViewDefinition Deserialize(XDocument serializedViewDefinition, LibraryDco libraryDco)
        {
            try
            {
                // A null load context makes IsMissingModel treat every model as known and makes
                // CreateMissingModel create nothing while properties are read.
                return this.Deserialize(serializedViewDefinition, libraryDco, null);
            }
            catch (Exception e)
            {
                // This catch also covers failures raised before the inner overload's try block,
                // such as a missing ViewDefinition element or an unparsable ViewId.
                ExceptionLogger.LogException(e, "deserializing view definition");
                throw;
            }
        }

        /// <summary>
        /// Deserializes the view definition.
        /// </summary>
        public IViewDefinition Deserialize(XDocument serializedViewDefinition, LibraryDco libraryDco, ModelLoadContext modelLoadContext)
        {
            // Extract the main element.
            XElement viewDefinitionElement = serializedViewDefinition.RequiredElement("ViewDefinition");

            // Set the model load context
            this.modelLoadContext = modelLoadContext;

            // Capture values that are used more than once.
            Identifier viewId = Identifier.Parse(viewDefinitionElement.RequiredAttribute("ViewId"));
            // Name, ID and extension are read before the try block so that its catch can include
            // them in the log message.
            string viewName = viewDefinitionElement.RequiredAttribute("ViewName");
            // Only the extension is stored in the XML; NamespaceInfo pairs it with a lazily
            // wrapped library definition and the View model type.
            string namespaceExtension = viewDefinitionElement.OptionalAttribute("NamespaceExtension");
            string groupName = viewDefinitionElement.OptionalAttribute("GroupName", string.Empty);
            
            // Create namespace for the view being deserialized.
            NamespaceInfo namespaceInfo = new NamespaceInfo(namespaceExtension, new LazyLibraryDefinition(libraryDco), Renravel.Common.ModelType.View);   
         
            try
            {
                // Create the inner definition.
                EntityDefinition entityDefinition = new EntityDefinition(viewName, viewId, libraryDco, namespaceInfo);

                // Instantiate a new, empty view element container definition.
                ViewDefinition viewDefinition = new ViewDefinition(viewName, viewId, entityDefinition, libraryDco, namespaceInfo)
                {
                    Description = viewDefinitionElement.OptionalAttribute("Description"),
                    GroupName = groupName,
                    ViewElementContainerProperties = new ViewDefinitionProperties()
                    {
                        Color = viewDefinitionElement.OptionalAttribute("Color"),
                        Title = viewDefinitionElement.OptionalAttribute("Title"),
                        IsDefaultView = viewDefinitionElement.OptionalAttribute("IsDefaultView", false),
                        IsSecurityDisabled = viewDefinitionElement.OptionalAttribute("IsSecurityDisabled", false),
                        IsTransparent = viewDefinitionElement.OptionalAttribute("IsTransparent", false),
                        IsPrintable = viewDefinitionElement.OptionalAttribute("IsPrintable", false),
                        IsModal = viewDefinitionElement.OptionalAttribute("IsModal", false)
                    } 
                };

                // Retrieve the properties.
                if (viewDefinition.ViewDefinitionProperties.IsModal)
                {
                    // A modal view without a ModalSize attribute takes the configured default size
                    // from Settings.Current.
                    viewDefinition.ViewDefinitionProperties.ModalSize = 
                    	viewDefinitionElement.OptionalAttribute("ModalSize", Settings.Current.DefaultModalSize);
                    
                    // IsModalSizeCustom is checked only after ModalSize has been assigned, which
                    // matches the serializer writing height and width under the same condition.
                    if (viewDefinition.ViewDefinitionProperties.IsModalSizeCustom)
                    {
                    	viewDefinition.ViewDefinitionProperties.ModalHeight = viewDefinitionElement.OptionalAttribute("ModalHeight");
                    	viewDefinition.ViewDefinitionProperties.ModalWidth = viewDefinitionElement.OptionalAttribute("ModalWidth");
                    }
                }
                
                // Descendants finds Region elements at any depth below Regions, not only direct
                // children.
                foreach (XElement regionElement in viewDefinitionElement.RequiredElement("Regions").Descendants("Region"))
                {
                    // Retrieve the name and ID.
                    string regionName = regionElement.RequiredAttribute("Name");
                    // First throws InvalidOperationException if ViewDiagram has no child element;
                    // the catch below logs and rethrows it.
                    XElement serializedViewDiagram = regionElement.RequiredElement("ViewDiagram").Elements().First();

                    // Regions are not created from the XML: each name must match a region the new
                    // ViewDefinition already holds. FirstOrDefault yields null when no region
                    // matches, and that result goes to Guard.Null with a message naming the
                    // region.
                    ViewDefinitionRegion matchingRegion = viewDefinition.ViewDefinitionRegions.FirstOrDefault(region => region.RegionName == regionName);
                    Guard.Null(matchingRegion, $"Cannot find a region with the name [{regionName}]");

                    // Field values are read against the region's own DisplayFieldDetails,
                    // materialized once with ToList, and replace whatever the region held before.
                    matchingRegion.DisplayFieldValues = this.nodeXmlSerializer.DeserializeFieldPropertyValues(regionElement, matchingRegion.DisplayFieldDetails.ToList());
                    
                    // Deserialize the region's view diagram and set it on this view.
                    matchingRegion.ViewDiagramModel = this.viewDiagramXmlSerializer.DeserializeModel(serializedViewDiagram, viewDefinition, regionName);
                }

                // Deserialize the properties.
                XElement propertiesElement = viewDefinitionElement.Element("Properties");
                
                // Properties is optional. When it is present, DeserializeEntityProperties reports
                // through dependenciesValid, and a false result returns null instead of a partial
                // view, so callers must handle null and tags are not read.
                if (propertiesElement != null)
                {
                    bool dependenciesValid;
                    this.DeserializeEntityProperties(propertiesElement, viewDefinition, out dependenciesValid);

                    if (!dependenciesValid)
                    {
                        return null;
                    }
                }

                // Tags are read last, and only for a view that got past the dependency check.
                this.DeserializeTags(viewDefinitionElement, viewDefinition);

                // Return the now-initialized view element container definition.
                return viewDefinition;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "deserializing view [Name: [{0}], ID: [{1}], NamespaceExtension: [{2}]]", viewName, viewId, namespaceExtension);

                throw;
            }
        }
        #endregion

        /// <summary>
        /// Overridden with an empty body, so unprocessed-dependency events cause no action in this
        /// serializer.
        /// </summary>
        protected override void OnUnprocessedDependency(UnprocessedDependencyEventArgs eventArgs)
        {
        }

        /// <inheritdoc />
        protected override IModelDefinition CreateMissingModel(Identifier modelId, LibraryDco libraryDco, IModelDefinition baseModelDefinition)
        {
            // Stays null unless a load context is present; only then is a view for the missing ID
            // created through ViewDefinitionService.
            IViewDefinition createdModel = null;

            if (this.modelLoadContext != null)
            {
                createdModel = ViewDefinitionService.Current.CreateMissingView(modelId, libraryDco);
            }

            return createdModel;
        }

        /// <inheritdoc />
        protected override void VerifyModelIsKnown(Identifier modelId, string context, string processingModel)
        {
            // With a null load context IsMissingModel is false, so this never throws.
            if (this.IsMissingModel(modelId))
            {
                throw new MissingDependencyException(modelId, $"Cannot find an model with the ID {modelId} ({context}) while processing {processingModel}");
            }
        }

        /// <inheritdoc />
        protected override bool IsMissingModel(Identifier modelId)
        {
            // A model counts as missing only when a load context exists and does not know the ID.
            bool result = false;

            if ((this.modelLoadContext != null) && (!this.modelLoadContext.IsKnownModel(modelId)))
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Views carry no child entity properties, so any attempt to add one throws
        /// NotSupportedException.
        /// </summary>
        protected override bool AddChildEntityProperty(IPropertiesProviderModelDefinition currentModelDefinition, string propertyName, Identifier identifier, Identifier childEntityId, bool isList, bool isOverride, OverrideMapping overrideMapping)
        {
            throw new NotSupportedException("Child entity properties are not supported on views.");
        }
    }
}
