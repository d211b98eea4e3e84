/*
 * Stores a save node's entity expressions in XML and reads them back. Each expression becomes an
 * Entity child whose text is the expression's string form. On reading, the text of each Entity
 * element is parsed back into an expression and added in document order. Errors are logged with
 * the owning process definition and rethrown.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Expression;

namespace MiriRa.Process
{
    public class SaveNodeXmlSerializer : ProcessNodeXmlSerializerBase
    {
        public override XName NodeName
        {
            get { return "SaveNode"; }
        }

        public SaveNodeXmlSerializer(IProcessDiagramContext processDiagramContext, IProcessNodeFactory processNodeFactory)
            : base(processDiagramContext, processNodeFactory)
        {
        }

        public override IProcessNode Deserialize(XElement serializedElement, IOperatingContext operatingContext)
        {
            try
            {
                SaveNode node = ProcessNodeFactory.CreateNode<SaveNode>(ProcessDiagramContext);
                // Descendants searches the whole subtree, so nested Entity elements are also read.
                // With none at all, the node keeps an empty list and its caption is "Save".
                foreach (var xmlElement in serializedElement.Descendants("Entity"))
                {
                    // XElement.Value concatenates all descendant text, so the element is expected
                    // to hold plain expression text.
                    string entityExpressionString = xmlElement.Value;
                    IExpression entityExpression = ProcessDiagramContext.ParseExpression(entityExpressionString);

                    node.AddEntity(entityExpression);
                }

                return node;
            }
            catch (Exception exception)
            {
                string diagramContextDescription = ExceptionLogger.Try(() => Convert.ToString(ProcessDiagramContext.ProcessDefinition));
                ExceptionLogger.LogException(exception, "deserializing [{0}] on [{1}]", NodeName, diagramContextDescription);
                throw;
            }
        }

        public override XElement Serialize(IProcessNode processNode)
        {
            try
            {
                var xmlElement = new XElement(NodeName);
                var saveNode = (SaveNode)processNode;

                if (saveNode.EntityExpressions.Any())
                {
                    foreach (var entityExpression in saveNode.EntityExpressions)
                    {
                        var expressionElement = new XElement("Entity");
                        // SetValue stores the expression's string form, and a null entry throws
                        // here and is logged and rethrown. The round trip depends on
                        // ParseExpression accepting exactly this text.
                        expressionElement.SetValue(entityExpression);
                        xmlElement.Add(expressionElement);
                    }
                }

                return xmlElement;
            }
            catch (Exception exception)
            {
                // A null or wrongly typed node fails inside the try, so the description is built
                // through ExceptionLogger.Try.
                string diagramContextDescription = ExceptionLogger.Try(() => Convert.ToString(processNode.DiagramContext.ProcessDefinition));
                ExceptionLogger.LogException(exception, "serializing [{0}] on [{1}]", NodeName, diagramContextDescription);
                throw;
            }
        }
    }
}
