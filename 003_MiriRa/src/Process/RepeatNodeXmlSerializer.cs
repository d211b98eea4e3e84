/*
 * Reads and writes a repeat node as an XML element named by NodeName, where the LoopType attribute
 * decides which other attributes matter. For-each loops carry EnumerationSource and IterationVar,
 * while any other loop type stores its condition through the base class's boolean-expression
 * helpers, so Serialize and Deserialize mirror each other. Both methods log failures with the
 * process definition and then rethrow.
 */
namespace MiriRa.Process
{
    using Renravel.Common;
    using System;
    using System.Xml.Linq;

    /// <summary>A repeat node xml serializer.</summary>
    public class RepeatNodeXmlSerializer : ProcessNodeXmlSerializerBase
    {
        public override XName NodeName => "RepeatNode";

        public RepeatNodeXmlSerializer(IProcessDiagramContext diagramContext, IProcessNodeFactory graphicalNodeFactory)
            : base(diagramContext, graphicalNodeFactory)
        {
        }

        /// <summary>Deserializes the given serialized element.</summary>
        /// <param name="serializedElement">  The serialized element.</param>
        /// <param name="operatingContext">The operating context to use to create the node.</param>
        /// <returns>An IProcessNode.</returns>
        public override IProcessNode Deserialize(XElement serializedElement, MiriRa.BoundedContext.IOperatingContext operatingContext)
        {
            try
            {
                var node = ProcessNodeFactory.CreateNode<RepeatNode>(ProcessDiagramContext);

                // A missing LoopType attribute defaults to the ForEach name, so an element without
                // it comes back as a for-each loop.
                LoopType loopType = serializedElement.OptionalAttribute("LoopType", Convert.ToString(LoopType.ForEach)).ToEnum<LoopType>();
                node.LoopType = loopType;
                if (loopType == LoopType.ForEach)
                {
                    var enumerationSource = serializedElement.OptionalAttribute("EnumerationSource");
                    // With an empty or absent EnumerationSource, no source is parsed and no
                    // iteration or index variable is registered.
                    if (enumerationSource.IsNotEmpty())
                    {
                        node.EnumerationSource = ProcessDiagramContext.ParseExpression(enumerationSource);
                        var iterationVar = serializedElement.OptionalAttribute("IterationVar");

                        node.RegisterTargetVariableFromName(iterationVar);
                        // Alongside the iteration variable, a system integer variable owned by
                        // this node is registered, named after it; for IterationVar "item" this is
                        // "itemLoopIndex".
                        node.DiagramContext.RegisterVariable(iterationVar + "LoopIndex", new MiriRa.TypeDefinition.IntegerTypeDefinition(), node, MiriRa.VariableDefinition.VariableType.System);
                    }
                }
                else
                {
                    // Read through the base-class helper that pairs with
                    // UpdateBooleanExpressionAttributes in Serialize.
                    node.WhileCondition = this.ExtractBooleanExpression(serializedElement);
                }

                return node;
            }
            catch (Exception ex)
            {
                var diagramContext = ExceptionLogger.Try(() => $"{ProcessDiagramContext.ProcessDefinition?.ToString()}");
                ExceptionLogger.LogException(ex, "deserializing [{0}] on [{1}]", this.NodeName, diagramContext);
                // A bare throw rethrows the original exception with its stack trace intact after
                // logging.
                throw;
            }
        }

        /// <summary>Serializes the given node.</summary>
        /// <param name="node">The node.</param>
        /// <returns>An XElement.</returns>
        public override XElement Serialize(IProcessNode node)
        {
            try
            {
                var typedNode = (RepeatNode)node;
                var xNode = new XElement(NodeName);
                // The enum is written by its name, which ToEnum in Deserialize parses back.
                xNode.SetAttributeValue("LoopType", typedNode.LoopType);

                if (typedNode.LoopType == LoopType.ForEach)
                {
                    // Interpolation turns a null source into an empty string, which Deserialize
                    // treats as no source.
                    xNode.SetAttributeValue("EnumerationSource", $"{typedNode.EnumerationSource}");
                    // A null target variable removes the attribute rather than writing an empty
                    // value.
                    xNode.SetAttributeValue("IterationVar", typedNode.TargetVariable);
                }
                else
                {
                    this.UpdateBooleanExpressionAttributes(xNode, typedNode.WhileCondition);
                }

                return xNode;
            }
            catch (Exception ex)
            {
                var diagramContext = ExceptionLogger.Try(() => $"{node.DiagramContext.ProcessDefinition?.ToString()}");
                var trace = ExceptionLogger.Try(() => $"{node.ToString()}");
                // The node's own text is logged here instead of NodeName.
                ExceptionLogger.LogException(ex, "serializing [{0}] on [{1}]", trace, diagramContext);

                throw;
            }
        }
    }
}
