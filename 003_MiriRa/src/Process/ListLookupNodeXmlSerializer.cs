using System.Diagnostics.CodeAnalysis;
using System;
using System.Xml.Linq;

using MiriRa.Expression;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    /// <summary>
    /// A class for serializing and deserializing a <see cref="ListLookupNode"/> type.
    /// </summary>
    public class ListLookupNodeXmlSerializer : VariableOriginatingLookupNodeXmlSerializer<ListLookupNode>
    {
        private readonly IExpressionParser m_expressionParser;

        /// <summary>
        /// Gets the name of the node.
        /// </summary>
        public override XName NodeName
        {
            get { return "ListLookupNode"; }
        }

        /// <summary>
        /// Creates an instance of the object.
        /// </summary>
        /// <param name="processDiagramContext">The context of the diagram containing the process.</param>
        /// <param name="processNodeFactory">The process node factory.</param>
        /// <param name="expressionParser">The expression parser.</param>
        public ListLookupNodeXmlSerializer(IProcessDiagramContext processDiagramContext, IProcessNodeFactory processNodeFactory, IExpressionParser expressionParser)
            : base(processDiagramContext, processNodeFactory)
        {
            m_expressionParser = expressionParser;
        }

        /// <summary>
        /// Gets the lookup source.
        /// </summary>
        /// <param name="listLookupNode">The lookup node.</param>
        /// <returns>The source name.</returns>
        protected override string GetLookupSource(ListLookupNode listLookupNode)
        {
            // A missing source is written as an empty string, so saving a node without a source
            // still succeeds.
            return listLookupNode.Source.IfNotNull(expression => Convert.ToString(expression), string.Empty);
        }

        /// <summary>
        /// Sets the lookup source.
        /// </summary>
        /// <param name="lookupNode">The lookup node.</param>
        /// <param name="sourceName">The source name.</param>
        protected override void SetNodeSource(ListLookupNode lookupNode, string sourceName)
        {
            // The source is rebuilt by parsing the saved text, which must round-trip with the
            // string form written by GetLookupSource.
            lookupNode.Source = ProcessDiagramContext.ParseExpression(sourceName);
        }
    }
}
