/*
 * Stores the branch type of boolean decision connections as a BranchType attribute on an element
 * named after the connection. Deserialize builds the connection with or without stored segments,
 * then sets BranchType explicitly. That overrides any branch the constructor picked from the
 * node's existing connections. Errors in either direction are logged with node or connection
 * context and rethrown.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Process
{
  public class BooleanDecisionProcessNodeConnectionXmlSerializer : IProcessNodeConnectionXmlSerializer
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public IProcessNodeConnection Deserialize(XElement serializedElement, DiagramConnectionPoint source, DiagramConnectionPoint destination, IList<DiagramConnectionSegment> segments)
    {
      try
      {
        // A null segment list selects the constructor that takes no segments.
        BooleanDecisionProcessNodeConnection processNodeConnection = segments == null ? new BooleanDecisionProcessNodeConnection(source, destination) : new BooleanDecisionProcessNodeConnection(source, destination, segments);
        // The attribute is compared with the enum name "IfBranch". Any other text, including
        // "Undefined", becomes ElseBranch.
        if (serializedElement.RequiredAttribute<string>((XName) "BranchType") == Convert.ToString(BooleanDecisionBranchType.IfBranch))
          processNodeConnection.BranchType = BooleanDecisionBranchType.IfBranch;
        else
          processNodeConnection.BranchType = BooleanDecisionBranchType.ElseBranch;
        return processNodeConnection;
      }
      catch (Exception ex)
      {
        IProcessNode sourceNode = ExceptionLogger.Try<IProcessNode>(() => source.Connectable as IProcessNode);
        IProcessNode destinationNode = ExceptionLogger.Try<IProcessNode>(() => destination.Connectable as IProcessNode);
        ExceptionLogger.LogException(ex, "deserializing boolean decision connection between source node [{0}] and destination node [{1}]", new object[2]
        {
          sourceNode,
          destinationNode
        });
        throw;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public XElement Serialize(IProcessNodeConnection processNodeConnection)
    {
      try
      {
        // Any other connection type makes this cast throw InvalidCastException, which is logged
        // below.
        BooleanDecisionProcessNodeConnection booleanDecisionConnection = (BooleanDecisionProcessNodeConnection) processNodeConnection;
        XElement connectionElement = new XElement((XName) processNodeConnection.Name);
        // The enum value is written via its ToString, for example "IfBranch", which is the text
        // Deserialize compares against.
        connectionElement.SetAttributeValue((XName) "BranchType", booleanDecisionConnection.BranchType);
        return connectionElement;
      }
      catch (Exception ex)
      {
        ExceptionLogger.LogException(ex, "serializing connection [{0}]", new object[1]
        {
          processNodeConnection
        });
        throw;
      }
    }
  }
}
