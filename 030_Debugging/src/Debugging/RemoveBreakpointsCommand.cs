/*
 * Carries a list of Instruction breakpoints to remove, converted to and from a breakpoints
 * element. Each breakpoint becomes one child produced by Instruction.Serialize.
 */
using System.Collections.Generic;
using System.Xml.Linq;
namespace Debugging
{
	internal class RemoveBreakpointsCommand : Command
	{
		public override CommandType CommandType { get { return CommandType.RemoveBreakpoints; } }
		public IEnumerable<Instruction> Breakpoints { get; private set; }
		public RemoveBreakpointsCommand(IEnumerable<Instruction> breakpoints)
		{
			Breakpoints = breakpoints;
		}
		internal RemoveBreakpointsCommand(XElement commandElement, long commandInstanceId) : base(commandElement,
		commandInstanceId)
		{
			var breakoutsElement = commandElement.RequiredElement(ELEMENT_BREAKPOINTS);
			var breakpoints = new List<Instruction>();
			// Every element under the breakpoints element, at any depth, is handed to
			// Instruction.Deserialize. An empty element gives an empty list.
			foreach (var breakoutElement in breakoutsElement.Descendants())
			{
				breakpoints.Add(Instruction.Deserialize(breakoutElement));
			}
			Breakpoints = breakpoints;
		}

		protected override void SerializeState(XElement commandElement)
		{
			var breakpointsElement = new XElement(ELEMENT_BREAKPOINTS);
			// The container is attached first and filled afterwards. The children still appear
			// because it is the same XElement instance.
			commandElement.Add(breakpointsElement);
			foreach (var breakpoint in Breakpoints)
			{
				breakpointsElement.Add(breakpoint.Serialize());
			}
		}
	}
}
