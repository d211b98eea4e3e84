/*
 * Asks for execution to continue until the given Instruction is reached, carried as a single
 * instruction element.
 */
using System.Xml.Linq;
namespace Debugging
{
	internal class RunToInstructionCommand : Command
	{
		public override CommandType CommandType { get { return CommandType.RunToInstruction; } }
		public Instruction RunToInstruction { get; set; }

		public RunToInstructionCommand(Instruction runToInstruction)
		{
			RunToInstruction = runToInstruction;
		}
		internal RunToInstructionCommand(XElement commandElement, long commandInstanceId) : base(commandElement,
		commandInstanceId)
		{
			// A round trip needs Instruction.Serialize to emit an element named
			// ELEMENT_INSTRUCTION, because that is the name read back here.
			var instructionElement = commandElement.RequiredElement(ELEMENT_INSTRUCTION);
			RunToInstruction = Instruction.Deserialize(instructionElement);
		}

		protected override void SerializeState(XElement commandElement)
		{
			commandElement.Add(RunToInstruction.Serialize());
		}
	}
}
