/*
 * Reports the instruction currently reached together with the call stack, as a command that
 * converts to XML and back. SerializeState appends the current instruction's element to the root
 * and then a CallStack element with one serialized Instruction per frame. The XML constructor
 * reads the instruction from the root element and collects every Instruction element under
 * CallStack.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Debugging;

internal class CurrentInstructionCommand : Command
{
	private Instruction _instruction;

	private IEnumerable<Instruction> _callStack;

	public override Debugging.CommandType CommandType
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return Debugging.CommandType.CurrentInstruction;
		}
	}

	public Instruction Instruction
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return _instruction;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private set
		{
			_instruction = value;
		}
	}

	public IEnumerable<Instruction> CallStack
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return _callStack;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private set
		{
			_callStack = value;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public CurrentInstructionCommand(Instruction instruction, IEnumerable<Instruction> callStack)
	{
		Instruction = instruction;
		CallStack = callStack;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal CurrentInstructionCommand(XElement commandElement, long commandInstanceId)
		: base(commandElement, commandInstanceId)
	{
		// Instruction.Deserialize receives the root command element here, not a child element.
		Instruction = Debugging.Instruction.Deserialize(commandElement);
		List<Instruction> callStack = new List<Instruction>();
		XElement callStackElement = XmlExtensions.RequiredElement(commandElement, ELEMENT_CALLSTACK);
		if (callStackElement != null)
		{
			// Descendants finds Instruction elements at any depth under CallStack; a CallStack
			// with none of them gives an empty stack.
			foreach (XElement instructionElement in callStackElement.Descendants(ELEMENT_INSTRUCTION))
			{
				callStack.Add(Debugging.Instruction.Deserialize(instructionElement));
			}
		}
		CallStack = callStack;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected override void SerializeState(XElement commandElement)
	{
		// Both Instruction and CallStack must be non-null here.
		commandElement.Add(Instruction.Serialize());
		XElement callStackElement = new XElement(ELEMENT_CALLSTACK);
		foreach (Instruction instruction in CallStack)
		{
			callStackElement.Add(instruction.Serialize());
		}
		commandElement.Add(callStackElement);
	}
}
