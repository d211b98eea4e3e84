/*
 * Reports the instruction where execution currently stands, together with its call stack.
 * Serialization appends the current instruction's element directly under the command element,
 * followed by a CallStack element that holds each stack entry. Deserialization hands the whole
 * command element to Instruction.Deserialize for the current instruction, and rebuilds the stack
 * from the Instruction elements under the required CallStack element.
 */
using System.Collections.Generic;
using System.Xml.Linq;

// ReSharper disable CheckNamespace

namespace Debugging
{
    internal class CurrentInstructionCommand : Command
    {
        public override CommandType CommandType { get { return CommandType.CurrentInstruction; } }
        public Instruction Instruction { get; private set; }
        public IEnumerable<Instruction> CallStack { get; private set; }

        public CurrentInstructionCommand(Instruction instruction, IEnumerable<Instruction> callStack)
        {
            Instruction = instruction;
            CallStack = callStack;
        }

        internal CurrentInstructionCommand(XElement commandElement, long commandInstanceId) : base(commandElement, commandInstanceId)
        {
            Instruction = Instruction.Deserialize(commandElement);
            var callStack = new List<Instruction>();
            var callStackElement = commandElement.RequiredElement(ELEMENT_CALLSTACK);
            if (callStackElement != null)
            {
                // Instruction elements are collected in document order at any depth under
                // CallStack, which reproduces the order written at serialization.
                foreach (var instructionElement in callStackElement.Descendants(ELEMENT_INSTRUCTION))
                {
                    callStack.Add(Instruction.Deserialize(instructionElement));
                }
            }
            CallStack = callStack;
        }

        protected override void SerializeState(XElement commandElement)
        {
            // The current instruction's element is written before the CallStack element, so it is
            // the command element's first child.
            commandElement.Add(Instruction.Serialize());
            var callStackElement = new XElement(ELEMENT_CALLSTACK);
            // CallStack must not be null here; an empty sequence writes an empty CallStack
            // element.
            foreach (var instruction in CallStack)
            {
                callStackElement.Add(instruction.Serialize());
            }
            commandElement.Add(callStackElement);
        }
    }
}
