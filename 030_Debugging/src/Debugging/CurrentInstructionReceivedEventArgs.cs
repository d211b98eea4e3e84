using System;

namespace Debugging
{
    /// <summary>
    /// Current instruction command received event args.
    /// </summary>
    public sealed class CurrentInstructionReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the current instruction.
        /// </summary>
        /// <value>The current instruction.</value>
        public Instruction CurrentInstruction { get; }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="T:Debugging.CurrentInstructionReceivedEventArgs"/> class.
        /// </summary>
        /// <param name="currentInstruction">Current instruction.</param>
        public CurrentInstructionReceivedEventArgs(Instruction currentInstruction)
        {
            // The instruction is taken from a current-instruction command pushed by the worker,
            // not from a reply to a request.
            this.CurrentInstruction = currentInstruction;
        }
    }
}
