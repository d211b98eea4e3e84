/*
 * Converts a TestConditionNode to and from XML. Serialize writes a TestConditionNode element with
 * a Name attribute and, when expressions exist, an Expressions child holding one Expression
 * element per boolean expression. Deserialize builds the node through the factory and reads the
 * name and expressions back. Base-class helpers write and read each expression's attributes. Both
 * directions log the failure with the process definition as context and rethrow the original
 * exception.
 */
using System;
using System.Xml.Linq;
using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Expression;

namespace MiriRa.Process
{
	public class TestConditionNodeXmlSerializer : ProcessNodeXmlSerializerBase
	{
		public override XName NodeName => "TestConditionNode";

		public TestConditionNodeXmlSerializer(IProcessDiagramContext processDiagramContext, IProcessNodeFactory processNodeFactory) :
			base(processDiagramContext, processNodeFactory)
		{

		}

		public override IProcessNode Deserialize(XElement serializedElement, IOperatingContext operatingContext)
		{
			try
			{
				var testCondition = ProcessNodeFactory.CreateNode<TestConditionNode>(ProcessDiagramContext);

				testCondition.Name = serializedElement.OptionalAttribute("Name");

				// Descendants walks every nested level, not just direct children, so an
				// Expressions element at any depth is picked up; if several match, each assignment
				// replaces the previous list and the last one wins.
				foreach (var expressionElement in serializedElement.Descendants())
				{
					if (expressionElement.Name == "Expressions")
					{
						testCondition.BooleanExpressions = RetrieveBooleanExpressions(expressionElement);
					}
				}

				return testCondition;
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
				// The cast throws InvalidCastException for any other node type, which is logged
				// below and rethrown.
				var testConditionNode = (TestConditionNode)node;
				var elem = new XElement(NodeName);
				elem.SetAttributeValue("Name", testConditionNode.Name);
				SerializeBooleanExpressions(testConditionNode, elem);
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

		private void SerializeBooleanExpressions(TestConditionNode testConditionNode, XElement elem)
		{
			// No Expressions element is written when the list is null or empty, so on
			// deserialization BooleanExpressions keeps whatever value the factory gave the new
			// node.
			if (!testConditionNode.BooleanExpressions.IsNullOrEmpty())
			{
				var exprElement = new XElement("Expressions");
				elem.Add(exprElement);

				foreach (var expr in testConditionNode.BooleanExpressions)
				{
					var exprSubElement = new XElement("Expression");
					exprElement.Add(exprSubElement);
					UpdateBooleanExpressionAttributes(exprSubElement, expr);
				}
			}
		}

		private System.Collections.Generic.IEnumerable<BooleanExpression> RetrieveBooleanExpressions(XElement exprSubElements)
		{
			var expressions = new System.Collections.Generic.List<BooleanExpression>();

			// Every element under Expressions is treated as an expression, including any element
			// nested inside an Expression element, because Descendants is not limited to direct
			// children.
			foreach (var exprSubElement in exprSubElements.Descendants())
			{
				var expr = ExtractBooleanExpression(exprSubElement);
				expressions.Add(expr);
			}

			return expressions;
		}
	}
}
