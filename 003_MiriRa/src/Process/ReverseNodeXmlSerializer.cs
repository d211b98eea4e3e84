/*
 * Converts reverse nodes to and from XML. Serialize writes a ReverseNode element with one
 * ExcludedEntity child per excluded entity, holding that entity's Id. Deserialize creates a fresh
 * node through the factory, parses each ExcludedEntity Id, resolves it to an entity definition
 * through EntityDefinitionService, and adds it to the node's exclusions. Both directions log
 * failures with the process definition and rethrow.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using MiriRa.BoundedContext;
using MiriRa.Entity;
using Renravel.Common.Identifiers;
using Renravel.Common;

namespace MiriRa.Process
{
    public class ReverseNodeXmlSerializer : ProcessNodeXmlSerializerBase
    {
        public override XName NodeName => "ReverseNode";

        public ReverseNodeXmlSerializer(IProcessDiagramContext processDiagramContext, IProcessNodeFactory processNodeFactory)
            : base(processDiagramContext, processNodeFactory)
        {
        }

        public override IProcessNode Deserialize(XElement serializedElement, IOperatingContext operatingContext)
        {
            try
            {
                var reverseNode = ProcessNodeFactory.CreateNode<ReverseNode>(ProcessDiagramContext);

                // Descendants matches ExcludedEntity elements at any depth, not only direct
                // children, and the entities are added in document order.
                foreach (var excludedEntitiesElement in serializedElement.Descendants("ExcludedEntity"))
                {
                    var id = Identifier.Parse(excludedEntitiesElement.RequiredAttribute("Id"));
                    // The entity is looked up by the parsed identifier and added exactly as
                    // returned, without a null check.
                    var entity = EntityDefinitionService.Current.FindById(id);
                    reverseNode.AddExcludedEntity(entity);   
                }

                return reverseNode;
            }
            catch (Exception exception)
            {
                var processDefinition = ExceptionLogger.Try(() => Convert.ToString(ProcessDiagramContext.ProcessDefinition));
                exception.LogException("deserializing [{0}] on [{1}]", NodeName, processDefinition);
                throw;
            }
        }

        public override XElement Serialize(IProcessNode processNode)
        {
            try
            {
                // A node with no exclusions serializes to an empty ReverseNode element, which
                // Deserialize turns back into a node with an empty list.
                var serializedElement = new XElement(NodeName);
                var reverseNode = (ReverseNode)processNode;

                if (reverseNode.ExcludedEntities.Any())
                {
                    foreach (var entity in reverseNode.ExcludedEntities)
                    {
                        // Note: the element will ultimately be of the format:
                        // <ExcludedEntity Id="8b104a53-0412-4777-8a89-2abb16b579d8" />
                        var excludedEntityElement = new XElement("ExcludedEntity");
                        excludedEntityElement.SetAttributeValue("Id", entity.Id);

                        serializedElement.Add(excludedEntityElement);
                    }
                }

                return serializedElement;
            }
            catch (Exception exception)
            {
                var processDefinition = ExceptionLogger.Try(() => Convert.ToString(processNode.DiagramContext.ProcessDefinition));
                exception.LogException("serializing [{0}] on [{1}]", NodeName, processDefinition);
                throw;
            }
        }
    }
}
