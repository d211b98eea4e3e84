using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using System;
using System.Collections.Generic;

namespace MiriRa.Process
{
    /// <summary>
    /// A node that evaluates an expression and returns true or false (Boolean).
    /// </summary>
    public sealed class TestConditionNode : NestableNode
    {
        private string m_name;
        private IEnumerable<BooleanExpression> m_booleanExpressions;

        /// <summary>
        /// Gets the node's friendly name.
        /// </summary>
        public override string FriendlyName
        {
            get { return "Test Condition"; }
        }

        /// <summary>
        /// Gets the text that should be displayed on the diagram node when no text has been specified.
        /// </summary>
        public override string DefaultNodeText
        {
            get
            {
                // A blank name falls back to the generic title.
                if (string.IsNullOrWhiteSpace(Name)) return FriendlyName;

                // For example, the name "OrderCheck" is shown as "Setup - Order Check".
                return $"Setup - {StringUtil.AddSpaceBeforeUppercase(Name)}";
            }
        }

        /// <summary>
        /// Gets or sets the variable name provided by the user to identify the test condition variable assignment.
        /// </summary>
        /// <value>A variable name.</value>
        public string Name
        {
            get { return m_name; }
            set
            {
                // Ordinal comparison means a change of case alone counts as a new name and
                // re-registers the origin.
                if (string.Equals(m_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                //  No matter what happened with the variable assignment origin update, clean up the old value.
                DiagramContext.RemoveVariableAssignmentOrigin(this, m_name);

                m_name = value;

                OnPropertyChanged(nameof(DefaultNodeText));
                OnPropertyChanged(nameof(Name));

                // A blank name registers no origin, so clearing the name leaves no variable
                // defined by this node.
                if (!string.IsNullOrWhiteSpace(Name))
                {
                    DiagramContext.UpdateVariableAssignmentOrigin(this, null, Name, new TestTypeDefinition(Name));
                }
            }
        }

        /// <summary>
        /// Gets or sets the boolean expressions.
        /// </summary>
        /// <value>the boolean expressions.</value>
        public IEnumerable<BooleanExpression> BooleanExpressions
        {
            get { return m_booleanExpressions; }
            set
            {
                // Reference equality is used, so assigning a different collection with the same
                // items still raises a change notification.
                if (Equals(BooleanExpressions, value))
                {
                    return;
                }

                m_booleanExpressions = value;

                OnPropertyChanged(nameof(BooleanExpressions));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestConditionNode"/> class.
        /// </summary>
        /// <param name="diagramContext">The diagram context.</param>
        public TestConditionNode(IProcessDiagramContext diagramContext)
            : base(diagramContext)
        {
            CreateConnectionPoints();
        }

        /// <summary>
        /// Creates an instance of the node type for deserialization.
        /// </summary>
        public TestConditionNode()
        {
        }

        /// <summary>
        /// Cleans up any member references to free memory ensuring the object dies.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                // The origin is removed before base disposal, while the diagram context is still
                // reachable.
                DiagramContext.RemoveVariableAssignmentOrigin(this, m_name);
                base.Dispose();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "disposing node [{0}]", this);

                throw;
            }
        }

        #region Implementation of IsNodeVisitable<in IProcessNodeVisitor>

        /// <summary>
        /// Accepts the specified project process visitor.
        /// </summary>
        /// <param name="processNodeVisitor">The project process visitor.</param>
        public override void Accept(IProcessNodeVisitor processNodeVisitor)
        {
            try
            {
                processNodeVisitor.Visit(this);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "processing node [{0}]", this);

                throw;
            }
        }

        #endregion
    }
}
