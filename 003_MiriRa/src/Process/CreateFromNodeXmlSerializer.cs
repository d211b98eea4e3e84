/*
 * Reads and writes the XML element for a CreateFromNode. Deserialize builds the node through the
 * node factory, then fills its source expression, optional target type and target variable from
 * attributes; Serialize writes the same three attributes back. The attribute names Variable,
 * FromExpression and CreateAsTypeId must stay identical in both methods for a node to survive a
 * round trip. Both methods log any failure with the node and its process for context, then rethrow
 * it unchanged.
 */
using System;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.Expression;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    public class CreateFromNodeXmlSerializer : ProcessNodeXmlSerializerBase
    {
        public CreateFromNodeXmlSerializer(IProcessDiagramContext processDiagramContext, IProcessNodeFactory processNodeFactory)
           : base(processDiagramContext, processNodeFactory)
        {
        }

        public override XName NodeName => "CreateFromNode";

        public override IProcessNode Deserialize(XElement serializedElement, IOperatingContext operatingContext)
        {
            try
            {
                var newNode = ProcessNodeFactory.CreateNode<CreateFromNode>(ProcessDiagramContext);

                // Expression text is parsed with the diagram's variable definitions and the
                // caller's operating context; a parse failure lands in the catch below and is
                // rethrown.
                newNode.FromExpression = serializedElement.OptionalAttribute("FromExpression")
                    .IfNotNull(expressionText => ExpressionParser.Current.Parse(expressionText, ProcessDiagramContext.VariableDefinitions, operatingContext));

                string createAsTypeIdText = serializedElement.OptionalAttribute("CreateAsTypeId");
                // A missing or empty CreateAsTypeId leaves CreateAsType at whatever the factory
                // produced.
                if (!string.IsNullOrEmpty(createAsTypeIdText))
                {
                    Identifier createAsTypeId = Identifier.Parse(createAsTypeIdText);
                    ITypeDefinition createAsType = TypeDefinitionService.Current.FindById(createAsTypeId);
                    // An id that resolves to no type definition is skipped without an error, so
                    // the load still succeeds with CreateAsType unset.
                    if (createAsType != null)
                    {
                        newNode.CreateAsType = createAsType;
                    }
                }

                newNode.RegisterTargetVariableFromName(serializedElement.OptionalAttribute("Variable"));

                return newNode;
            }
            catch (Exception ex)
            {
                // The process name is obtained through ExceptionLogger.Try, so building the log
                // message is itself wrapped; the bare throw keeps the original exception and stack
                // trace.
                var processName = ExceptionLogger.Try(() => Convert.ToString(ProcessDiagramContext.ProcessDefinition));

                ExceptionLogger.LogException(ex, "deserializing [{0}] on [{1}]", NodeName, processName);
                throw;
            }
        }

        public override XElement Serialize(IProcessNode node)
        {
            try
            {
                // A node of any other type fails this cast with InvalidCastException, which the
                // catch logs and rethrows.
                var createFromNode = (CreateFromNode)node;

                var serializedElement = new XElement(NodeName);

                serializedElement.SetAttributeValue("Variable", createFromNode.TargetVariable);
                serializedElement.SetAttributeValue("FromExpression", Convert.ToString(createFromNode.FromExpression));
                // The type is stored by its Id, which Deserialize parses and looks up through
                // TypeDefinitionService.
                serializedElement.SetAttributeValue("CreateAsTypeId", createFromNode.CreateAsType.IfNotNull(type => type.Id));

                return serializedElement;
            }
            catch (Exception ex)
            {
                var nodeDescription = ExceptionLogger.Try(() => Convert.ToString(node));
                var processName = ExceptionLogger.Try(() => Convert.ToString(node.DiagramContext.ProcessDefinition));

                ExceptionLogger.LogException(ex, "serializing [{0}] on [{1}]", nodeDescription, processName);
                throw;
            }
        }
    }
}
