/*
 * Converts evaluation nodes to and from an EvaluationNode element that holds the target variable
 * name in a Variable attribute and the expression in a child Expression element. Serialize always
 * writes the expression as CDATA. Deserialize prefers that CDATA but falls back to an Expression
 * attribute on the node element. Failures in either direction are logged with the process
 * definition and rethrown.
 */
using System;
using System.Xml.Linq;

using Renravel.Common;
using MiriRa.BoundedContext;

namespace MiriRa.Process
{
    public class EvaluationNodeXmlSerializer : ProcessNodeXmlSerializerBase
    {
        public override XName NodeName { get { return "EvaluationNode"; } }

        public EvaluationNodeXmlSerializer(IProcessDiagramContext processDiagramContext, IProcessNodeFactory processNodeFactory)
            : base(processDiagramContext, processNodeFactory) { }

        public override IProcessNode Deserialize(XElement serializedElement, IOperatingContext operatingContext)
        {
            try
            {
                var node = ProcessNodeFactory.CreateNode<EvaluationNode>(ProcessDiagramContext);

                node.RegisterTargetVariableFromName(serializedElement.OptionalAttribute("Variable"));

                // The Expression element must exist even when the attribute form is used. The
                // CDATA is checked first, so when both are present the CDATA wins.
                var expressionElement = serializedElement.RequiredElement("Expression");
                string expression;
                if (TryGetCDataValue(expressionElement, out expression))
                {
                    node.FormattedExpression = expression;
                }
                else
                {
                    node.FormattedExpression = serializedElement.RequiredAttribute("Expression");
                }

                return node;
            }
            catch (Exception ex)
            {
                var processDefinitionName = ExceptionLogger.Try(() => Convert.ToString(ProcessDiagramContext.ProcessDefinition));
                ex.LogException("deserializing [{0}] on [{1}]", NodeName, processDefinitionName);
                throw;
            }
        }

        public override XElement Serialize(IProcessNode node)
        {
            try
            {
                // A node of another type throws InvalidCastException here, which the catch logs
                // and rethrows.
                var evaluationNode = (EvaluationNode)node;
                var element = new XElement(NodeName);
                // Convert.ToString turns a null target variable into an empty string, so the
                // Variable attribute is always written, even when empty.
                element.SetAttributeValue("Variable", Convert.ToString(evaluationNode.TargetVariable));

                var expressionElement = new XElement("Expression");
                // Defect 12363 - Serializing an empty expression can lead to invalid XML
                expressionElement.Add(new XCData(evaluationNode.FormattedExpression ?? string.Empty));
                element.Add(expressionElement);
                return element;
            }
            catch (Exception ex)
            {
                var processDefinitionName = ExceptionLogger.Try(() => Convert.ToString(node.DiagramContext.ProcessDefinition));
                var nodeName = ExceptionLogger.Try(() => Convert.ToString(node));
                ex.LogException("serializing [{0}] on [{1}]", nodeName, processDefinitionName);
                throw;
            }
        }
    }
}
