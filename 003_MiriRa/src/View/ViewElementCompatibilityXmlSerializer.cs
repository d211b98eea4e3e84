/*
 * Converts a view element compatibility definition to and from XML. The XML has a root holding
 * Container elements, each with ViewElementId and PropertyId attributes and CompatibleElement
 * children that carry ViewElementId and Allowed. Deserialize builds the object from the root
 * downward, adding one container per Container node and one entry per CompatibleElement node,
 * while Serialize writes the same shape under a Compatibilities root. The two directions are not
 * symmetric: containers with no entries are not written, so reading back the output drops them.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;

namespace MiriRa.View
{
    /// <summary>
    /// Serializes and Deserializes the View Element Compatibility definition
    /// </summary>
    [UsedImplicitly]
    public class ViewElementCompatibilityXmlSerializer : IViewElementCompatibilityXmlSerializer
    {
        /// <inheritdoc />
        public IViewElementCompatibility Deserialize(XDocument serializedViewElementCompatibility, LibraryDco libraryDco)
        {
            try
            {
                // Stays null when the document has no root, which LoadModelDefinitions treats as
                // nothing to load.
                ViewElementCompatibility viewElementCompatibility = null;

                XElement viewElementCompatibilityNode = serializedViewElementCompatibility.Root;
                if (viewElementCompatibilityNode != null)
                {
                    // The library comes from the caller rather than the XML, because Serialize
                    // writes no library information.
                    viewElementCompatibility = new ViewElementCompatibility(libraryDco);

                    // The root element's name is not checked; only its Container children are
                    // read.
                    DeserializeCompatibilities(viewElementCompatibilityNode, viewElementCompatibility);
                }

                return viewElementCompatibility;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "deserializing view element for library [{0}]", libraryDco);
                throw;
            }
        }

        /// <summary>
        /// Serializes the View Element Compatibility into <see cref="XDocument"/> after validating the View Element Compatibility
        /// </summary>
        /// <param name="viewElementCompatibility">The View Element Compatibility to be serialized into <see cref="XDocument"/></param>
        public XDocument Serialize(IViewElementCompatibility viewElementCompatibility)
        {
            try
            {
                // Checked before any XML is built, so a null argument fails here and is logged by
                // the catch below.
                Guard.NullArgument(viewElementCompatibility, "viewElementCompatibility");

                XElement compatibilitiesNode = new XElement("Compatibilities");

                SerializeCompatibilities(viewElementCompatibility, compatibilitiesNode);

                return new XDocument(compatibilitiesNode);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "serializing view element compatibility [{0}]", viewElementCompatibility);
                throw;
            }
        }

        private static void SerializeCompatibilities(IViewElementCompatibility viewElementCompatibility, XElement compatibilitiesNode)
        {
            foreach (CompatibleContainerElement element in viewElementCompatibility.ContainerElements)
            {
                // Containers with no compatible elements are left out, so they are lost on a write
                // and read round trip.
                if (element.CompatibleViewElements.Any())
                {
                    XElement containerNode = new XElement("Container", 
                                                          new XAttribute("ViewElementId", element.ContainerViewElementId),
                                                          new XAttribute("PropertyId", element.CompatiblePropertyId));
                    compatibilitiesNode.Add(containerNode);
                    SerializeCompatibleViewElements(element, containerNode);
                }
            }
        }

        private static void SerializeCompatibleViewElements(CompatibleContainerElement element, XElement containerNode)
        {
            foreach (CompatibleViewElement compatibleViewElement in element.CompatibleViewElements)
            {
                XElement compatibleViewElementNode = new XElement("CompatibleElement", 
                                                                  new XAttribute("ViewElementId", compatibleViewElement.CompatibleElementId),
                                                                  new XAttribute("Allowed", compatibleViewElement.Allowed));

                containerNode.Add(compatibleViewElementNode);
            }
        }

        private void DeserializeCompatibilities(XElement viewElementCompatibilityNode, ViewElementCompatibility viewElementCompatibility)
        {
            foreach (XElement containerNode in viewElementCompatibilityNode.Elements("Container"))
            {
                // Any failure from RequiredAttribute or Identifier.Parse propagates out of
                // Deserialize, which logs and rethrows it.
                Identifier viewElementId = Identifier.Parse(containerNode.RequiredAttribute("ViewElementId"));
                Identifier propertyId = Identifier.Parse(containerNode.RequiredAttribute("PropertyId"));

                // Add creates the container entry and returns it so that its compatible elements
                // can be attached next.
                CompatibleContainerElement containerElement = viewElementCompatibility.ContainerElements.Add(viewElementId, propertyId);
                DeserializeCompatibleViewElements(containerNode, containerElement);
            }
        }

        private void DeserializeCompatibleViewElements(XElement containerNode, CompatibleContainerElement containerElement)
        {
            foreach (XElement compatibleViewElementNode in containerNode.Elements("CompatibleElement"))
            {
                Identifier viewElementId = Identifier.Parse(compatibleViewElementNode.RequiredAttribute("ViewElementId"));
                // A missing Allowed attribute reads as false, so such an entry denies the element
                // rather than permitting it.
                bool allowed = compatibleViewElementNode.OptionalAttribute("Allowed", false);

                containerElement.CompatibleViewElements.Add(viewElementId, allowed);
            }
        }
    }
}
