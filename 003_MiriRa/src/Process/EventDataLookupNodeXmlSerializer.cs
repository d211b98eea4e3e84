/*
 * Converts event data lookup nodes to and from XML, extending the shared data lookup format with
 * UiEventVariable and LookupMode attributes. Serialize writes the base element and then appends
 * both attributes. Deserialize lets the base serializer build the node, parses the event variable
 * text back into an expression against the diagram's variable definitions, and converts the mode
 * text to a LookupMode value. Failures in either direction are logged with the process definition
 * and rethrown unchanged.
 */
using System;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using Renravel.Common;
using System.Xml.Linq;
using MiriRa.BoundedContext;

namespace MiriRa.Process
{
    public class EventDataLookupNodeXmlSerializer : DataLookupNodeXmlSerializer
    {
        public override XName NodeName => "EventDataLookupNode";

        public EventDataLookupNodeXmlSerializer(IProcessDiagramContext processDiagramContext, IProcessNodeFactory processNodeFactory,
            ITypeDefinitionService typeDefinitionService)
            : base(processDiagramContext, processNodeFactory, typeDefinitionService)
        {
        }

        public override XElement Serialize(IProcessNode node)
        {
            try
            {
                var lookupNode = (EventDataLookupNode)node;
                var serializeElement = base.Serialize(node);

                // The event variable is stored in its string form, which Deserialize later parses
                // back with ExpressionParser.
                serializeElement.Add(new XAttribute("UiEventVariable", Convert.ToString(lookupNode.UiEventVariable)));
                serializeElement.Add(new XAttribute("LookupMode", lookupNode.LookupMode));

                return serializeElement;
            }
            catch (Exception exception)
            {
                var processDefinition = ExceptionLogger.Try(() => Convert.ToString(node.DiagramContext.ProcessDefinition));
                var nodeName = ExceptionLogger.Try(() => Convert.ToString(node));

                exception.LogException("serializing [{0}] node on [{1}]", nodeName, processDefinition);
                throw;
            }
        }

        public override IProcessNode Deserialize(XElement serializedElement, IOperatingContext operatingContext)
        {
            try
            {
                // The cast expects an EventDataLookupNode; CreateLookupNode is the override that
                // creates nodes of that type for the base serializer.
                var lookupNode = (EventDataLookupNode)base.Deserialize(serializedElement, operatingContext);

                var uiEventVariableName = serializedElement.RequiredAttribute("UiEventVariable");
                lookupNode.UiEventVariable = ExpressionParser.Current.Parse(uiEventVariableName, ProcessDiagramContext.VariableDefinitions, ProcessDiagramContext.OperatingContext);

                var mode = serializedElement.RequiredAttribute("LookupMode");
                // Expects the mode text written by Serialize.
                lookupNode.LookupMode = mode.ToEnum<LookupMode>();

                return lookupNode;
            }
            catch (Exception exception)
            {
                var processDefinition = ExceptionLogger.Try(() => Convert.ToString(ProcessDiagramContext.ProcessDefinition));
                exception.LogException("deserializing [{0}] node on [{1}]", NodeName, processDefinition);
                throw;
            }
        }

        protected override DataLookupNode CreateLookupNode(IProcessDiagramContext processDiagramContext)
        {
            return ProcessNodeFactory.CreateNode<EventDataLookupNode>(ProcessDiagramContext);
        }
    }
}
