/*
 * Stores a test decision node as a TestDecisionNode element whose only content is the
 * TestConditionVariableId attribute. Deserialize creates the node through the factory and resolves
 * that id back to a variable through the diagram context, so the variable must already be known to
 * that context. Errors in either direction are logged with the process definition and rethrown.
 */
using System;
using System.Xml.Linq;
using Renravel.Common;
using MiriRa.BoundedContext;

namespace MiriRa.Process
{
	public class TestDecisionNodeXmlSerializer : ProcessNodeXmlSerializerBase
	{
		public override XName NodeName => "TestDecisionNode";

		public TestDecisionNodeXmlSerializer(IProcessDiagramContext processDiagramContext, IProcessNodeFactory processNodeFactory) :
			base(processDiagramContext, processNodeFactory)
		{

		}

		public override IProcessNode Deserialize(XElement serializedElement, IOperatingContext operatingContext)
		{
			try
			{
				var testDecision = ProcessNodeFactory.CreateNode<TestDecisionNode>(ProcessDiagramContext);
				testDecision.TestConditionVariable = ProcessDiagramContext.FindVariable(serializedElement.OptionalAttribute("TestConditionVariableId"));
				return testDecision;
			}
			catch (Exception e)
			{
				var serializedProcess = ExceptionLogger.Try(() => Convert.ToString(ProcessDiagramContext.ProcessDefinition));
				ExceptionLogger.LogException(e, "deserializing [{0}] on [{1}]", NodeName, serializedProcess);
				throw;
			}
		}

		public override XElement Serialize(IProcessNode node)
		{
			try
			{
				var testDecisionNode = (TestDecisionNode)node;
				var elem = new XElement(NodeName);

				// When no variable is set, the attribute is left out entirely.
				if (testDecisionNode.TestConditionVariable != null)
				{
					elem.SetAttributeValue("TestConditionVariableId", testDecisionNode.TestConditionVariable.VariableId);
				}

				return elem;
			}
			catch (Exception e)
			{
				var serializedProcess = ExceptionLogger.Try(() => Convert.ToString(node.DiagramContext.ProcessDefinition));
				var serializedNode = ExceptionLogger.Try(() => Convert.ToString(node));
				ExceptionLogger.LogException(e, "serializing [{0}] on [{1}]", serializedNode, serializedProcess);
				throw;
			}
		}
	}
}
