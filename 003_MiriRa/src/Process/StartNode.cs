using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Renravel.Common;
using MiriRa.TypeDefinition;
using Mindscape.WpfDiagramming;

namespace MiriRa.Process
{
    /// <summary>
    /// The single entry node of a process; it holds no state of its own and reads and writes the
    /// process's input and output variables through the diagram context.
    /// </summary>
    public sealed class StartNode : ProcessNodeBase, IScopedProcessNode
    {
        public override Size DefaultSize => NodeSizes.DefaultOblongShapeSize;

        /// <summary>
        /// Nothing may connect into the start node; it only has an outgoing point.
        /// </summary>
        public override bool CanReceiveNewConnections => false;

        public override string FriendlyName => "Start";
        public override bool IsStart => true;

        public List<IVariableDefinition> InputOutputVariableDefinitions
        {
            // Builds a new list on every read, so editing the returned list changes nothing until
            // it is assigned back.
            get => DiagramContext.ProcessDefinition
                                .RetrieveInputOutputVariables()
                                .ToList();
            set
            {
                // Since every read returns a fresh list, this equality check only matches when the
                // same instance is passed in, so almost every assignment writes and raises a
                // change notification.
                if (Equals(InputOutputVariableDefinitions, value)) return;
                SetInputOutputVariableDefinitions(value);
                OnPropertyChanged(nameof(InputOutputVariableDefinitions));
            }
        }

        public StartNode(IProcessDiagramContext diagramContext)
                : base(diagramContext)
        {
            CreateConnectionPoints();
        }

        /// <summary>
        /// Parameterless constructor creates no connection points.
        /// </summary>
        public StartNode()
        {
        }

        public override void Accept(IProcessNodeVisitor processNodeVisitor)
        {
            try
            {
                processNodeVisitor.Visit(this);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "processing node [{0}]", this);
                throw;
            }
        }

        public void SetInputOutputVariableDefinitions(List<IVariableDefinition> value)
        {
            try
            {
                // The context is updated first; the process definition then copies its variables
                // back from the context, so both hold the same set before the header inputs are
                // rebuilt.
                DiagramContext.UpdateInputOutputVariables(value);

                DiagramContext.ProcessDefinition.ResetInputOutputVariables(DiagramContext.RetrieveInputOutputVariables());
                DiagramContext.ProcessDefinition.ResetHeaderInputVariables();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "setting input output variable definitions [{0}]", this);
                throw;
            }
        }

        protected override void CreateConnectionPoints()
        {
            ConnectionPoints.Add
                (
                    new ProcessNodeConnectionPoint
                    (
                        this,
                        Edge.Bottom
                    )
                );
        }
    }
}
