/*
 * Carries the breakpoint instructions sent with an attach request and round-trips them through
 * XML. The public constructor keeps the caller's sequence as given. The internal constructor is
 * the one that Command.Deserialize reaches by reflection, and it rebuilds a list from the
 * Breakpoints element. SerializeState writes each breakpoint back under a fresh Breakpoints
 * element.
 */
using System.Collections.Generic;
using System.Xml.Linq;

// ReSharper disable CheckNamespace

namespace Debugging
{
    internal class AttachCommand : Command
    {
        public override CommandType CommandType { get { return CommandType.Attach; } }

        public IEnumerable<Instruction> Breakpoints { get; private set; }

        public AttachCommand(IEnumerable<Instruction> breakpoints)
        {
            Breakpoints = breakpoints;
        }

        internal AttachCommand(XElement commandElement, long commandInstanceId)
            : base(commandElement, commandInstanceId)
        {
            var breakpointsElement = commandElement.RequiredElement(ELEMENT_BREAKPOINTS);
            var breakpoints = new List<Instruction>();
            // Descendants() yields every element below Breakpoints at any depth, not only direct
            // children, and each one is passed to Instruction.Deserialize.
            foreach (var breakPointElement in breakpointsElement.Descendants())
            {
                breakpoints.Add(Instruction.Deserialize(breakPointElement));
            }
            Breakpoints = breakpoints;
        }

        protected override void SerializeState(XElement commandElement)
        {
            // The container is attached to the command element first and then filled, so an empty
            // sequence still produces an empty Breakpoints element for the reader to require.
            var breakpointsElement = new XElement(ELEMENT_BREAKPOINTS);
            commandElement.Add(breakpointsElement);
            foreach (var breakpoint in Breakpoints)
            {
                breakpointsElement.Add(breakpoint.Serialize());
            }
        }
    }
}
