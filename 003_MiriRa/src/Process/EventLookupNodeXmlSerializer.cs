/*
 * Maps an event lookup node to and from an XML element named EventLookupNode, on top of the
 * lookup-node serialization in the base class. The source is written as the string form of its
 * expression, or empty when absent, and is read back by parsing that text.
 */
using System;
using System.Xml.Linq;
using MiriRa.Expression;

namespace MiriRa.Process
{
  public class EventLookupNodeXmlSerializer : VariableOriginatingLookupNodeXmlSerializer<EventLookupNode>
  {
    private readonly IExpressionParser m_ExpressionParser;

    public override XName NodeName => "EventLookupNode";

    public EventLookupNodeXmlSerializer(IProcessDiagramContext processDiagramContext, IProcessNodeFactory processNodeFactory, IExpressionParser expressionParser) : base(processDiagramContext, processNodeFactory)
    {
      m_ExpressionParser = expressionParser;
    }

    protected override string GetLookupSource(EventLookupNode eventLookupNode)
    {
      return eventLookupNode.Source.IfNotNull(x => Convert.ToString(x), string.Empty);
    }

    protected override void SetNodeSource(EventLookupNode lookupNode, string sourceName)
    {
      lookupNode.Source = m_ExpressionParser.Parse(sourceName, ProcessDiagramContext.VariableDefinitions, ProcessDiagramContext.OperatingContext);
    }
  }
}
