using System;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    /// <summary>
    /// Base for instruction steps. Each step has a doubly linked chain of next steps and one child
    /// chain, whose first step is ChildInstructionNodeRoot.
    /// </summary>
    public abstract class InstructionNodeBase : IInstructionNode, IInstructionNodeBase
    {
        #region IInstructionNode Members

        /// <summary>
        /// Gets the next node in this scope.
        /// </summary>
        /// <value>The next node in this scope.</value>
        public IInstructionNode ChildInstructionNodeRoot { get; private set; }

        /// <summary>
        /// Gets or sets the process node.
        /// </summary>
        /// <value>The process node.</value>
        public IProcessNode ProcessNode { get; set; }

        /// <summary>
        /// Gets or sets the node path.
        /// </summary>
        /// <value>The node path.</value>
        public ProcessNodePath NodePath { get; set; }

        /// <summary>
        /// Gets or sets the scope registry.
        /// </summary>
        /// <value>The scope registry.</value>
        public PathScopeRegistry ScopeRegistry { get; set; }

        /// <summary>
        /// Appends the child instruction.
        /// </summary>
        /// <param name="instructionNode">The instruction node.</param>
        /// <param name="processNodePath">The process node path.</param>
        public virtual void AppendChildInstruction(IInstructionNode instructionNode, ProcessNodePath processNodePath)
        {
            try
            {
                Guard.State(instructionNode == this, "A node cannot be a child of itself.");

                // The first child becomes the root of the child chain and is never replaced. Later
                // children are appended to the tail, starting from the last child added.
                if (ChildInstructionNodeRoot == null)
                {
                    ChildInstructionNodeRoot = instructionNode;
                }
                else
                {
                    mCurrentInstructionNode.AppendNextInstruction(instructionNode);
                }
                // Remembers the last appended child so the next call extends the chain from there.
                // The cast throws InvalidCastException if the step does not derive from
                // InstructionNodeBase.
                mCurrentInstructionNode = (InstructionNodeBase)instructionNode;
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "appending child instruction node [{0}] to instruction node [{1}]", instructionNode, this);
                throw;
            }
        }

        /// <summary>
        /// Gets the next instruction node.
        /// </summary>
        /// <value>The next instruction node.</value>
        public IInstructionNode NextInstructionNode { get; private set; }

        /// <summary>
        /// Gets the previous instruction node.
        /// </summary>
        /// <value>The previous instruction node.</value>
        public IInstructionNode PreviousInstructionNode { get; private set; }

        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public abstract void Accept(IInstructionNodeVisitor visitor);

        /// <summary>
        /// Appends the next instruction.
        /// </summary>
        /// <param name="instructionNode">The instruction node.</param>
        public virtual void AppendNextInstruction(IInstructionNode instructionNode)
        {
            try
            {
                Guard.State(instructionNode == this, "Cannot append a node to itself.");
                // Walks to the end of the chain, so appending through a step in the middle still
                // adds at the tail. Recursion depth grows with the chain length.
                var lastNode = FindLastNextInstructionNode();
                var next = (InstructionNodeBase)instructionNode;
                // Both links are set so the chain can be walked in either direction.
                next.PreviousInstructionNode = lastNode;
                lastNode.NextInstructionNode = instructionNode;
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "appending next instruction node [{0}] to instruction node [{1}]", instructionNode, this);
                throw;
            }
        }

        /// <summary>
        /// Appends the immediate next instruction.
        /// </summary>
        /// <param name="instructionNode">The instruction node.</param>
        public virtual void AppendImmediateNextInstruction(IInstructionNode instructionNode)
        {
            try
            {
                Guard.State(instructionNode == this, "Cannot append a node to itself.");
                // Splices the new step between this step and its current next step, so A->B
                // becomes A->N->B.
                if (NextInstructionNode != null)
                {
                    var current = (InstructionNodeBase)instructionNode;
                    var tempNext = (InstructionNodeBase)NextInstructionNode;
                    current.PreviousInstructionNode = this;
                    current.NextInstructionNode = tempNext;
                    tempNext.PreviousInstructionNode = current;
                    NextInstructionNode = current;
                }
                else
                {
                    // With no next step, the splice reduces to a plain append at the tail.
                    AppendNextInstruction(instructionNode);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "appending immediate next instruction node [{0}] to instruction node [{1}]", instructionNode, this);
                throw;
            }
        }

        #region Overrides of Object

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return string.Format("Type: {0}, Process Node: [{1}]", GetType().Name, ProcessNode);
        }

        #endregion

        #endregion

        /// <summary>
        /// Inserts a step directly after insertAfterNode, which need not be this step, and relinks
        /// the old successor behind the inserted step.
        /// </summary>
        protected void InsertAfter(IInstructionNode instructionNode, IInstructionNode insertAfterNode)
        {
            try
            {
                Guard.State(instructionNode == insertAfterNode, "Cannot insert a node after itself.");
                IInstructionNode lastNode = insertAfterNode.NextInstructionNode;
                ((InstructionNodeBase)instructionNode).PreviousInstructionNode = insertAfterNode;
                ((InstructionNodeBase)insertAfterNode).NextInstructionNode = instructionNode;
                // When insertAfterNode was the tail, the inserted step becomes the new tail with
                // no next link.
                if (lastNode != null)
                {
                    ((InstructionNodeBase)lastNode).PreviousInstructionNode = instructionNode;
                    ((InstructionNodeBase)instructionNode).NextInstructionNode = lastNode;
                }
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "inserting instruction node [{0}] after instruction node [{1}]", instructionNode, insertAfterNode);
                throw;
            }
        }

        #region Constructors

        protected InstructionNodeBase()
        {
        }

        #endregion

        #region Member Variables

        /// <summary>
        /// The last child appended; it is used only to extend the child chain.
        /// </summary>
        private InstructionNodeBase mCurrentInstructionNode;

        /// <summary>
        /// Returns this step when it has no next step.
        /// </summary>
        private InstructionNodeBase FindLastNextInstructionNode()
        {
            if (NextInstructionNode == null)
            {
                return this;
            }
            return ((InstructionNodeBase)NextInstructionNode).FindLastNextInstructionNode();
        }

        #endregion

    }
}
