/*
 * Reads and writes list management nodes as a ListManagementNode XML element with three
 * attributes: ListActionType, ListItem for the modifier expression, and SourceList for the
 * destination list expression. Deserializing parses the two expression attributes through the
 * diagram context and skips either one when it is missing or empty. Serializing writes the
 * properties directly as attribute values. Failures are logged and rethrown unchanged.
 */
using System;
using System.Xml.Linq;

using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Expression;


namespace MiriRa.Process
{
	public class ListManagementNodeXmlSerializer
		: ProcessNodeXmlSerializerBase
	{
		private readonly IExpressionParser m_ExpressionParser;


		public override XName NodeName
		{
			get { return "ListManagementNode"; }
		}


		public ListManagementNodeXmlSerializer(IProcessDiagramContext processDiagramContext, IProcessNodeFactory processNodeFactory, IExpressionParser expressionParser)
			: base(processDiagramContext, processNodeFactory)
		{
			m_ExpressionParser = expressionParser;
		}


		public override IProcessNode Deserialize(XElement serializedElement, IOperatingContext operatingContext)
		{
			try
			{
				var processNode = ProcessNodeFactory.CreateNode<ListManagementNode>(ProcessDiagramContext);

				// A missing ListActionType attribute defaults to the name of ListActionType.Add,
				// and the text is then converted to the enum.
				processNode.ListActionType = serializedElement.OptionalAttribute("ListActionType", Convert.ToString(ListActionType.Add)).ToEnum<ListActionType>();

				var listItem = serializedElement.OptionalAttribute("ListItem");
				// A missing or empty attribute leaves the property null, so empty text is never
				// parsed.
				if (listItem.IsNotEmpty())
					processNode.ListModifierItem = ProcessDiagramContext.ParseExpression(listItem);

				// The SourceList attribute holds the value the node calls DestinationListVariable.
				var sourceListVariable = serializedElement.OptionalAttribute("SourceList");
				if (sourceListVariable.IsNotEmpty())
					processNode.DestinationListVariable = ProcessDiagramContext.ParseExpression(sourceListVariable);

				return processNode;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "deserializing list management node");

				throw;
			}
		}


		public override XElement Serialize(IProcessNode node)
		{
			try
			{
				var listManagementNode = (ListManagementNode) node;

				var serializedElement = new XElement(NodeName);

				// SetAttributeValue writes the value's string form and removes the attribute when
				// the value is null. A null ListItem or SourceList is therefore absent from the
				// XML and reads back as null. The enum is written by name, which ToEnum reads
				// back.
				serializedElement.SetAttributeValue("ListActionType", listManagementNode.ListActionType);
				serializedElement.SetAttributeValue("ListItem", listManagementNode.ListModifierItem);
				serializedElement.SetAttributeValue("SourceList", listManagementNode.DestinationListVariable);

				return serializedElement;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "serializing list management node [{0}]", node);

				throw;
			}
		}
	}
}
