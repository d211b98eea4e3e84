/*
 * Carries breakpoints to set, along with a flag that says whether existing ones are cleared first.
 * Both go into one breakpoints element: the flag as its clear-existing attribute, and each
 * Instruction as a child.
 */
using System.Collections.Generic;
using System.Xml.Linq;
namespace Debugging
{
	internal class SetBreakpointsCommand : Command
	{
		public override CommandType CommandType { get { return CommandType.SetBreakpoints; } }
		public IEnumerable<Instruction> Breakpoints { get; private set; }
		public bool ClearExistingBreakpoints { get; private set; }
		public SetBreakpointsCommand(IEnumerable<Instruction> breakpoints, bool clearExistingBreakpoints)
		{
			Breakpoints = breakpoints;
			ClearExistingBreakpoints = clearExistingBreakpoints;
		}
		internal SetBreakpointsCommand(XElement commandElement, long commandInstanceId) : base(commandElement,
		commandInstanceId)
		{
			var breakoutsElement = commandElement.RequiredElement(ELEMENT_BREAKPOINTS);
			// The flag must be present as a bool attribute on the breakpoints element itself, not
			// on the command element.
			ClearExistingBreakpoints = breakoutsElement.RequiredAttribute<bool>(ATTRIBUTE_CLEAR_EXISTING);
			var breakpoints = new List<Instruction>();
			// All descendant elements, at any depth, are read as instructions. An empty element
			// gives an empty list.
			foreach (var breakoutElement in breakoutsElement.Descendants())
			{
				breakpoints.Add(Instruction.Deserialize(breakoutElement));
			}
			Breakpoints = breakpoints;
		}

		protected override void SerializeState(XElement commandElement)
		{
			var breakpointsElement = new XElement(ELEMENT_BREAKPOINTS, new XAttribute(ATTRIBUTE_CLEAR_EXISTING,
			ClearExistingBreakpoints));
			commandElement.Add(breakpointsElement);
			foreach (var breakpoint in Breakpoints)
			{
				breakpointsElement.Add(breakpoint.Serialize());
			}
		}
	}
}
