using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.TypeDefinition;
using System;
using System.Xml.Linq;

namespace MiriRa.Process
{
    /// <summary>
    /// Represents a base type for an <see cref="IProcessNode"/> type that performs
    /// XML seralization and deserialization specific to a type derived from the <see cref="VariableOriginatingLookupNode"/> type.
    /// </summary>
    /// <typeparam name="TLookupNode">The <see cref="IProcessNode"/> to perform XML serialization and deserialization.</typeparam>
    public abstract class VariableOriginatingLookupNodeXmlSerializer<TLookupNode> : LookupNodeXmlSerializer<TLookupNode> where TLookupNode : VariableOriginatingLookupNode
    {
        /// <summary>
        /// Constant representing the name of the MaximumResults attribute on the lookup node.
        /// </summary>
        protected const string ATTRIBUTE_MAXIMUM_RESULTS = "MaximumResults";

        /// <summary>
        /// Constant representing the name of the ResultType attribute on the lookup node.
        /// </summary>
        protected const string ATTRIBUTE_RESULTTYPE = "ResultType";

        /// <summary>
        /// Constant representing the name of the VariableId attribute on the lookup node.
        /// </summary>
        protected const string ATTRIBUTE_VARIABLE = "VariableId";

        /// <summary>
        /// Instantiates a new instance of the <see cref="VariableOriginatingLookupNodeXmlSerializer{TLookupNode}"/> base class using the specified collection of <see cref="INodeProvider"/> objects when creating new <see cref="IProcessNodeSerializer"/> instances.
        /// </summary>
        protected VariableOriginatingLookupNodeXmlSerializer(IProcessDiagramContext processDiagramContext, IProcessNodeFactory processNodeFactory)
            : base(processDiagramContext, processNodeFactory)
        {
        }

        /// <summary>
        /// Called when the <see cref="IProcessNode"/> is XML deserialized.
        /// </summary>
        /// <param name="serializedElement">The <see cref="XElement"/> holding the serialized node.</param>
        /// <param name="operatingContext">The <see cref="IOperatingContext"/> used during deserialization.</param>
        /// <returns>The deserialized <see cref="IProcessNode"/>.</returns>
        public override IProcessNode Deserialize(XElement serializedElement, IOperatingContext operatingContext)
        {
            try
            {
                // If the base result is not a VariableOriginatingLookupNode, the as cast gives
                // null. The node-specific attributes are then skipped and null is returned.
                var node = base.Deserialize(serializedElement, operatingContext) as VariableOriginatingLookupNode;

                // Process any node-specific settings
                if (node != null)
                {
                    // Update the variable result type
                    node.ResultType = serializedElement.RequiredAttribute(ATTRIBUTE_RESULTTYPE).ToEnum<ResultType>();

                    // Update the variable assignment
                    node.RegisterTargetVariableFromName(serializedElement.RequiredAttribute(ATTRIBUTE_VARIABLE));

                    // Update the maximum results value
                    var maximumResults = serializedElement.OptionalAttribute(ATTRIBUTE_MAXIMUM_RESULTS);
                    // The attribute is optional, so ParseExpression may receive null when no limit
                    // was saved.
                    node.MaximumResults = ProcessDiagramContext.ParseExpression(maximumResults);
                }

                return node;
            }
            catch (Exception ex)
            {
                // Building the log message is wrapped in Try so that a failure while describing
                // the process does not hide the original exception.
                var processDefinitionName = ExceptionLogger.Try(() => Convert.ToString(ProcessDiagramContext.ProcessDefinition));
                ExceptionLogger.LogException(ex, "deserializing [{0}] node on [{1}]", NodeName, processDefinitionName);
                throw;
            }
        }


        
        /// <summary>
        /// Called when the source <see cref="IProcessNode"/> is XML serialized.
        /// </summary>
        /// <param name="node">The <see cref="IProcessNode"/> that is to be XML serialized.</param>
        /// <returns>An <see cref="XElement"/> of the serialized node.</returns>
        public override XElement Serialize(IProcessNode node)
        {
            try
            {
                var nodeElement = base.Serialize(node);
                var sourceNode = (TLookupNode)node;

                // A null TargetVariable is written as an empty string, since
                // Convert.ToString(null) is empty. Deserialize reads this attribute as required.
                nodeElement.SetAttributeValue(ATTRIBUTE_VARIABLE, Convert.ToString(sourceNode.TargetVariable));
                nodeElement.SetAttributeValue(ATTRIBUTE_RESULTTYPE, sourceNode.ResultType);

                var maximumResults = Convert.ToString(sourceNode.MaximumResults);

                // The attribute is written only when there is a limit, which matches the
                // OptionalAttribute read in Deserialize.
                if (!string.IsNullOrEmpty(maximumResults))
                    nodeElement.SetAttributeValue(ATTRIBUTE_MAXIMUM_RESULTS, maximumResults);

                return nodeElement;
            }
            catch (Exception ex)
            {
                var processDefinitionName = ExceptionLogger.Try(() => Convert.ToString(node.DiagramContext.ProcessDefinition));
                var nodeName = ExceptionLogger.Try(() => Convert.ToString(node));

                ExceptionLogger.LogException(ex, "serializing [{0}] node on [{1}]", nodeName, processDefinitionName);
                throw;
            }
        }
    }
}
