/*
 * Diagram node that can contain process nodes. CanBeParent switches that ability on or off, and
 * RetrieveStartNode returns a nestable node to use as the start.
 */
#region

using System;
using System.Collections.Generic;
using ActiproSoftware.Text.Parsing;
using Mindscape.WpfDiagramming.Foundation;

#endregion

namespace MiriRa.Process
{
    public interface IParentNode : IDiagramNode
    {
        Boolean CanBeParent { get; set; }

        IList<IProcessNode> ChildNodes { get; }

        INestableNode RetrieveStartNode();
    }
}
