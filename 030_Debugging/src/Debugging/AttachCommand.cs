/*
 * Carries the breakpoint instructions sent on attach and converts them to and from the XML command
 * format. SerializeState writes a Breakpoints element holding one serialized Instruction per
 * breakpoint, and the internal constructor, reached through Command.Deserialize, reads them back.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Debugging;

internal class AttachCommand : Command
{
	private IEnumerable<Instruction> _breakpoints;

	public override Debugging.CommandType CommandType
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return Debugging.CommandType.Attach;
		}
	}

	public IEnumerable<Instruction> Breakpoints
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return _breakpoints;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private set
		{
			_breakpoints = value;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public AttachCommand(IEnumerable<Instruction> breakpoints)
	{
		Breakpoints = breakpoints;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal AttachCommand(XElement commandElement, long commandInstanceId)
		: base(commandElement, commandInstanceId)
	{
		XElement breakpointsElement = XmlExtensions.RequiredElement(commandElement, ELEMENT_BREAKPOINTS);
		List<Instruction> breakpoints = new List<Instruction>();
		// Each descendant element of Breakpoints, at any depth, goes to Instruction.Deserialize,
		// so an empty Breakpoints element gives an empty list.
		foreach (XElement breakpointElement in breakpointsElement.Descendants())
		{
			breakpoints.Add(Instruction.Deserialize(breakpointElement));
		}
		Breakpoints = breakpoints;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected override void SerializeState(XElement commandElement)
	{
		XElement breakpointsElement = new XElement(ELEMENT_BREAKPOINTS);
		commandElement.Add(breakpointsElement);
		// Breakpoints must be non-null here; the Breakpoints element is still added when it has no
		// children.
		foreach (Instruction breakpoint in Breakpoints)
		{
			breakpointsElement.Add(breakpoint.Serialize());
		}
	}
}
