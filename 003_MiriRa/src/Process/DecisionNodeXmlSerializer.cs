/*
 * Converts decision nodes to and from an XML element named DecisionNode. Only the node's boolean
 * expression is kept, and it is read from and written to the element's attributes through base
 * class helpers. In both directions a failure is logged with the process name and then rethrown.
 */
using System.Xml.Linq;

using Renravel.Common;
using MiriRa.BoundedContext;


namespace MiriRa.Process
{
	public class DecisionNodeXmlSerializer
		: ProcessNodeXmlSerializerBase
	{
		public override XName NodeName
		{
			get { return "DecisionNode"; }
		}


		public DecisionNodeXmlSerializer(IProcessDiagramContext processDiagramContext, IProcessNodeFactory processNodeFactory)
			: base(processDiagramContext, processNodeFactory)
		{

		}


		public override IProcessNode Deserialize(XElement serializedElement, IOperatingContext operatingContext)
		{
			try
			{
				// The node is created through the factory, bound to the serializer's diagram
				// context. The operatingContext argument is not used here.
				var processNode = ProcessNodeFactory.CreateNode<DecisionNode>(ProcessDiagramContext);

				processNode.BooleanExpression = ExtractBooleanExpression(serializedElement);

				return processNode;
			}
			catch (System.Exception ex)
			{
				// The process name is fetched through ExceptionLogger.Try inside the catch block.
				// The bare throw below keeps the original exception and its stack trace.
				var processName = ExceptionLogger.Try(() => System.Convert.ToString(ProcessDiagramContext.ProcessDefinition));
				ExceptionLogger.LogException(ex, "deserializing [{0}] on process [{1}]", NodeName, processName);

				throw;
			}
		}


		public override XElement Serialize(IProcessNode node)
		{
			try
			{
				var serializedElement = new XElement(NodeName);

				// The cast throws InvalidCastException for any other node type. That exception is
				// logged and rethrown like any other failure.
				var decisionNode = (DecisionNode) node;

				UpdateBooleanExpressionAttributes(serializedElement, decisionNode.BooleanExpression);

				return serializedElement;
			}
			catch (System.Exception ex)
			{
				var processName = ExceptionLogger.Try(() => System.Convert.ToString(node.DiagramContext.ProcessDefinition));
				var nodeName = ExceptionLogger.Try(() => System.Convert.ToString(node));
				ExceptionLogger.LogException(ex, "serializing [{0}] on [{1}]", nodeName, processName);

				throw;
			}
		}
	}
}
