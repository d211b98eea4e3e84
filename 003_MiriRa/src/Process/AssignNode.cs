using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Expression;
using MiriRa.View;

namespace MiriRa.Process
{
    /// <summary>
    ///     A graph node that encapsulates variable assignments within a process.
    /// </summary>
    public sealed class AssignNode : NestableNode
    {
        private List<VariableAssignmentItem> _assignments;

        /// <summary>
        ///     The friendly name of the assign node in the toolbox
        /// </summary>
        public override string FriendlyName
        {
            get { return "Assign"; }
        }


        /// <summary>
        ///     The default node text for my object
        /// </summary>
        public override string DefaultNodeText
        {
            get
            {
                // The caption falls back to the toolbox name when there are no assignments,
                // including when the list was never created.
                if (Assignments.IsNullOrEmpty())
                {
                    return FriendlyName;
                }
                
                var result = new StringBuilder();

                if (Assignments.Any())
                {
                    // Only the first two assignments are compared: with names "Grid.Width" and
                    // "Grid.Height" the caption becomes "Set Grid properties", even if a third
                    // assignment targets another component.
                    if (Assignments.Count() > 1)
                    {
                        var parent = Convert.ToString(Assignments.First().Name).Split('.').First();
                        var isSameComponent = Convert.ToString(Assignments.ElementAt(1).Name).Split('.').First() == parent;

                        if (isSameComponent)
                        {
                            result.AppendFormat("Set {0} properties", parent);
                            return Convert.ToString(result);
                        }
                    }

                    // On screen models, an assignment whose first name segment matches a diagram
                    // node shows only the target, without the value.
                    if (DiagramContext.OwnerModelDefinition.ModelType == ModelType.Screen)
                    {
                        var parent = Convert.ToString(Assignments.First().Name).Split('.').First();

                        // When the owner is not a view container, the null-conditional operator
                        // yields null and the generic "Set x to y" caption is used.
                        if ((DiagramContext.ProcessDefinition.Owner as IViewElementContainerDefinition)?.RetrieveAllDiagramNodes().FirstOrDefault(node => node.Name == parent) != null)
                        {
                            result.AppendFormat("Set {0}", ExpressionFriendlyNameRetriever.RetrieveFriendlyName(Assignments.First().Name, false, false));
                            if (Assignments.Count() > 1)
                            {
                                result.Append(" and more...");
                            }

                            return Convert.ToString(result);
                        }
                    }

                    result.AppendFormat("Set {0} to {1}", ExpressionFriendlyNameRetriever.RetrieveFriendlyName(Assignments.First().Name, false, false), ExpressionFriendlyNameRetriever.RetrieveFriendlyName(Assignments.First().Value, true, false));
                    if (Assignments.Count() > 1)
                    {
                        result.Append(" and more...");
                    }

                    return Convert.ToString(result);
                }

                return FriendlyName;
            }
        }

        /// <summary>
        ///     Returns a sequence of all assignments represented by this node.
        /// </summary>
        public IEnumerable<VariableAssignmentItem> Assignments
        {
            get { return _assignments; }
        }

        /// <summary>
        ///     Basic Constructor
        /// </summary>
        public AssignNode()
        {
        }

        /// <summary>
        ///     Constructor that is used with a diagram context
        /// </summary>
        /// <param name="diagramContext">The diagram context.</param>
        public AssignNode(IProcessDiagramContext diagramContext) : base(diagramContext)
        {
            CreateConnectionPoints();
        }

        /// <summary>
        ///  Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                RemoveAllAssignments();

                base.Dispose();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "disposing [{0}]", this);
                throw;
            }
        }

        /// <summary>
        ///     Adds a single assignment to the node's internal list of assignments.
        /// </summary>
        /// <param name="variableName">The name of the variable to assign to.</param>
        /// <param name="value">The assigned value, which can be a scalar or an in-line expression.</param>
        public void AddAssignmentVariable(string variableName, string value)
        {
            try
            {
                Guard.NullArgument(variableName, nameof(variableName));
                Guard.NullArgument(value, nameof(value));

                // The list is created lazily, so Assignments stays null until the first assignment
                // is added.
                if (_assignments == null)
                {
                    _assignments = new List<VariableAssignmentItem>();
                }

                // The value is parsed before the variable origin is recorded so the variable can
                // take the data type of the value expression.
                var valueExpression = DiagramContext.ParseExpression(value);
                // The origin is registered before the item is added; if parsing the name on the
                // next line throws, the origin stays registered without a matching item.
                DiagramContext.UpdateVariableAssignmentOrigin(this, null, variableName, valueExpression.DataType);
                var assignmentItem = new VariableAssignmentItem(DiagramContext.ParseExpression(variableName), valueExpression);
                _assignments.Add(assignmentItem);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, $"adding assignment variable ({variableName}={value}) to node [{this}]");
                throw;
            }
        }

        /// <summary>
        ///     Removes all existing variable assignments from this node.
        /// </summary>
        public void RemoveAllAssignments()
        {
            try
            {
                if (_assignments != null)
                {
                    foreach (var assignment in _assignments)
                    {
                        // Each origin is unregistered before the list is cleared, so the context
                        // no longer attributes these variables to this node.
                        DiagramContext.RemoveVariableAssignmentOrigin(this, assignment.Name);
                    }
                    _assignments.Clear();
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing all assignments in [{0}]", this);
                throw;
            }
        }

        /// <summary>
        ///     Accepts a visitor and invokes its method associated with this type. This is part of the visitor pattern implementation
        ///     and it is called by
        ///     the client.
        /// </summary>
        /// <param name="processNodeVisitor">The visitor object.</param>
        public override void Accept(IProcessNodeVisitor processNodeVisitor)
        {
            try
            {
                processNodeVisitor.Visit(this);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "processing [{0}]", this);
                throw;
            }
        }
    }
}
