/*
 * Instruction is an immutable pair of a process id and an instruction id that is compared by value
 * and converts to and from an XML element holding both ids as attributes. Deserialize accepts
 * either that element or a parent that contains it, and returns Empty when neither is found.
 */
using System;
using System.Xml.Linq;

namespace Debugging
{
    public struct Instruction
    {
        /// <summary>
        /// This field is never assigned, so Empty is the default struct, with both ids null.
        /// </summary>
        private static readonly Instruction empty;

        private readonly string instructionId;
        private readonly string processId;

        public static Instruction Empty
        {
            get { return empty; }
        }

        public string InstructionId
        {
            get { return instructionId; }
        }

        public string ProcessId
        {
            get { return processId; }
        }

        public Instruction(string processId, string instructionId)
        {
            this.instructionId = instructionId;
            this.processId = processId;
        }

        public static bool operator ==(Instruction left, Instruction right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Instruction left, Instruction right)
        {
            return !left.Equals(right);
        }

        public static Instruction Deserialize(XElement commandElement)
        {
            var instruction = commandElement;
            // A parent element is also accepted. Its first child named Instruction is used, and if
            // it has no such child the result is Empty.
            if (commandElement.Name != "Instruction")
            {
                instruction = commandElement.Element("Instruction");
            }

            if (instruction != null)
            {
                // Casting a missing attribute to string gives null, so an absent attribute becomes
                // a null id rather than an error.
                var localInstruction = (string)instruction.Attribute("InstructionId");
                return new Instruction((string)instruction.Attribute("ProcessId"), localInstruction);
            }

            return Empty;
        }

        public bool Equals(Instruction other)
        {
            // The comparison is ordinal and treats two null ids as equal, so Empty equals any
            // instance built with two nulls.
            return string.Equals(instructionId, other.instructionId) && string.Equals(processId, other.processId);
        }

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }

            return other is Instruction && Equals((Instruction)other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Null ids hash as 0. The unchecked block lets the multiplication wrap instead of
                // throwing in a checked build.
                return ((instructionId != null ? instructionId.GetHashCode() : 0) * 397) ^ (processId != null ? processId.GetHashCode() : 0);
            }
        }

        public XElement Serialize()
        {
            // Null ids are written as empty strings. A serialized Empty therefore reads back with
            // "" ids and no longer equals Empty.
            return new XElement("Instruction", new XAttribute("ProcessId", ProcessId ?? string.Empty), new XAttribute("InstructionId", InstructionId ?? string.Empty));
        }
    }
}
