/*
 * Marks a usage found on a single node of a process diagram. The node's text is shown as its name,
 * and Accept dispatches visitors to the overload for node locations.
 */
using System;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.Process;

namespace MiriRa.Refactoring
{
    public class ProcessNodeUsageLocation : UsageLocation<IProcessNode>
    {
        public override IModelDefinition ModelDefinition
        {
            // The owning model is reached through the node's diagram context, so a usage on a node
            // is attributed to the process that holds the diagram.
            get { return Location.DiagramContext.ProcessDefinition; }
        }

        public override string DisplayName
        {
            get { return Location.NodeText; }
        }

        public ProcessNodeUsageLocation(IProcessNode location)
            : base(UsageLocationType.ProcessNode, location)
        {
        }

        public override void Accept(IUsageLocationVisitor usageLocationVisitor)
        {
            try
            {
                usageLocationVisitor.Visit(this);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "[{0}] visiting [{1}]", usageLocationVisitor, this);
                throw;
            }
        }

        public override string ToString()
        {
            return $"{base.ToString()}, DisplayName: {DisplayName}";
        }
    }
}
