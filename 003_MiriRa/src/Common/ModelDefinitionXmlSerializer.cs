/*
 * Shared helpers that write a model definition's tags into a Tags element and read them back. Each
 * tag becomes a Tag element with its name as text and its type in a Type attribute, and reading
 * rebuilds a TagCollection from those elements. The type named Category in code is stored as
 * Group, so writing and reading must go through the paired mapping methods.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Renravel.Dal.Interface;
using MiriRa.Taxonomy;

namespace MiriRa.Common
{
    public abstract class ModelDefinitionXmlSerializer
    {
        /// <summary>
        /// Deserializes the tags.
        /// </summary>
        /// <param name="serializedModel">The serialized model.</param>
        /// <param name="currentModelDefinition">The current model.</param>
        protected void DeserializeTags(XElement serializedModel, IModelDefinition currentModelDefinition)
        {
            XElement serializedTags = serializedModel.Element("Tags");
            // Without a Tags element, the definition's current Tags are left untouched. An empty
            // Tags element yields an empty collection.
            if (serializedTags != null)
                currentModelDefinition.Tags = new TagCollection(serializedTags.Elements("Tag").Select(o => new Tag(o.Value, MapPersistedTagTypeNameToCurrentTagTypeName(XmlExtensions.RequiredAttribute(o, "Type")).ToEnum<TagType>())));
        }

        /// <summary>
        /// Serializes the tags.
        /// </summary>
        /// <param name="modelDefinition">The model definition.</param>
        /// <param name="modelDefinitionElement">The model definition element.</param>
        protected void SerializeTags(IModelDefinition modelDefinition, XElement modelDefinitionElement)
        {
            var tagsElement = new XElement("Tags");
            // A null tag collection still writes an empty Tags element.
            if (modelDefinition.Tags != null)
            {
                foreach (Tag tag in modelDefinition.Tags)
                {
                    var tagElement = new XElement("Tag", tag.TagName);
                    tagElement.Add(new XAttribute("Type", MapCurrentTagTypeNameToPersistedTagTypeName(tag.TagType.ToString())));

                    tagsElement.Add(tagElement);
                }
            }
            modelDefinitionElement.Add(tagsElement);
        }

        /// <summary>
        /// Only the Group/Category pair is renamed, and every other name passes through unchanged.
        /// For example, a stored "Group" reads as "Category" before ToEnum turns it into a TagType.
        /// </summary>
        private string MapPersistedTagTypeNameToCurrentTagTypeName(string persistedTagTypeName) => persistedTagTypeName == "Group" ? "Category" : persistedTagTypeName;
        private string MapCurrentTagTypeNameToPersistedTagTypeName(string currentTagTypeName) => currentTagTypeName == "Category" ? "Group" : currentTagTypeName;
    }
}
