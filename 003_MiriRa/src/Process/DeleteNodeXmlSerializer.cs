/*
 * Reads and writes a Delete node as XML under the element name "DeleteNode". Each entity
 * expression is stored as the text of its own "Entity" child element. Deserialization parses that
 * text back through the diagram context and adds the expressions in document order. Failures in
 * either direction are logged together with the process definition and rethrown.
 */
using System;
using System.Linq;
using System.Xml.Linq;

using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Expression;

namespace MiriRa.Process
{
	public class DeleteNodeXmlSerializer: ProcessNodeXmlSerializerBase
	{
		public override XName NodeName => "DeleteNode";

		public DeleteNodeXmlSerializer(IProcessDiagramContext processDiagramContext, IProcessNodeFactory processNodeFactory)
			: base(processDiagramContext, processNodeFactory) { }

		public override IProcessNode Deserialize(XElement serializedElement, IOperatingContext operatingContext)
		{
			try
			{
				// The node is built through the factory with this serializer's diagram context.
				var newNode = ProcessNodeFactory.CreateNode<DeleteNode>(ProcessDiagramContext);

				// Descendants matches "Entity" elements at any depth, not only direct children.
				foreach (XElement entity in serializedElement.Descendants("Entity"))
				{
					string serializedExpression = entity.Value;

					// Restoring the node depends on ParseExpression accepting the text that
					// Serialize wrote.
					IExpression entityExpression = ProcessDiagramContext.ParseExpression(serializedExpression);

					newNode.AddEntity(entityExpression);
				}

				return newNode;
			}
			catch (Exception exception)
			{
				string process = ExceptionLogger.Try(() => Convert.ToString(ProcessDiagramContext.ProcessDefinition));
				ExceptionLogger.LogException(exception, "deserializing [{0}] on [{1}]", NodeName, process);
				throw;
			}
		}

		public override XElement Serialize(IProcessNode processNode)
		{
			try
			{
				XElement serializedElement = new XElement(NodeName);

				DeleteNode deleteNode = (DeleteNode)processNode;
				if (deleteNode.EntityExpressions.Any())
				{
					foreach (IExpression entityExpression in deleteNode.EntityExpressions)
					{
						XElement serializedEntity = new XElement("Entity");
						// XElement.SetValue stores an object of this kind as its ToString text.
						serializedEntity.SetValue(entityExpression);

						serializedElement.Add(serializedEntity);
					}
				}

				// A node without entities serializes to an empty "DeleteNode" element, and reading
				// it back gives a node with no entities.
				return serializedElement;
			}
			catch (Exception exception)
			{
				string process = ExceptionLogger.Try(() => Convert.ToString(processNode.DiagramContext.ProcessDefinition));
				ExceptionLogger.LogException(exception, "serializing [{0}] on [{1}]", NodeName, process);
				throw;
			}
		}
	}
}
