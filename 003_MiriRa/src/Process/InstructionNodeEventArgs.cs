/*
 * Carries one instruction node to event handlers. The node is fixed at construction and exposed
 * read-only, and a null node is stored as given.
 */
using System;

namespace MiriRa.Process
{
    public class InstructionNodeEventArgs : EventArgs
    {
        private readonly IInstructionNode mInstructionNode;

        /// <summary>
        /// Gets the instruction node.
        /// </summary>
        /// <value>The instruction node.</value>
        public IInstructionNode InstructionNode
        {
            get { return mInstructionNode; }
        }

        #region Constructors

        public InstructionNodeEventArgs(IInstructionNode instructionNode)
        {
            mInstructionNode = instructionNode;
        }

        #endregion
    }
}
