/*
 * Reads and writes test-decision connections as XML elements whose only stored value is a
 * BranchType attribute. Deserialize builds the connection, letting its constructor assign a
 * default branch, then overwrites it with the stored one; Serialize writes an element named after
 * the connection.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Renravel.Common;
using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;

namespace MiriRa.Process {
  public class TestDecisionProcessNodeConnectionXmlSerializer
      : IProcessNodeConnectionXmlSerializer {
    public IProcessNodeConnection Deserialize(
        XElement serializedElement,
        DiagramConnectionPoint source,
        DiagramConnectionPoint destination,
        IList<DiagramConnectionSegment> segments) {
      try {
        // The segment-taking constructor is used only when segments are supplied; otherwise the
        // connection is built from its two points alone.
        var processNodeConnection =
            segments != null
                ? new TestDecisionProcessNodeConnection(
                    source,
                    destination,
                    segments)
                : new TestDecisionProcessNodeConnection(
                    source,
                    destination);

        var testResult = serializedElement.RequiredAttribute<string>(
            "BranchType");
        // The stored value replaces whatever branch the constructor chose from the source node's
        // sibling connections.
        processNodeConnection.BranchType =
            testResult.ToEnum<TestResultType>();
        return processNodeConnection;
      } catch (Exception exception) {
        // Source and destination nodes are fetched only for the log message.
        var sourceProcessNode = ExceptionLogger.Try(
            () => source.Connectable as IProcessNode);
        var destinationProcessNode = ExceptionLogger.Try(
            () => destination.Connectable as IProcessNode);
        ExceptionLogger.LogException(
            exception,
            "deserializing test decision connection between source node [{0}] "
            + "and destination node [{1}]",
            sourceProcessNode,
            destinationProcessNode);
        throw;
      }
    }

    public XElement Serialize(
        IProcessNodeConnection processNodeConnection) {
      try {
        // Any other connection type fails this cast and is logged and rethrown.
        var processNodeConnectionToSerialize =
            (TestDecisionProcessNodeConnection) processNodeConnection;
        var connectionXElement = new XElement(
            name: processNodeConnectionToSerialize.Name);
        // The enum is written as its member name text.
        connectionXElement.SetAttributeValue(
            name: "BranchType",
            value: processNodeConnectionToSerialize.BranchType);
        return connectionXElement;
      } catch (Exception exception) {
        ExceptionLogger.LogException(
            exception,
            "serializing connection [{0}]",
            processNodeConnection);
        throw;
      }
    }
  }
}
