using System;
using Renravel.Common;
using MiriRa.Process;
using global::Debugging;

namespace MiriRa.Debugging
{
	/// <summary>
	/// Encapsulates a simple breakpoint in a given process node.
	/// </summary>
	public class Breakpoint
	{
		/// <summary>
		/// Gets the process node.
		/// </summary>
		public IProcessNode ProcessNode { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] private set; }

		/// <summary>
		/// Initializes a new instance of <see cref="Breakpoint"/>.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public Breakpoint(IProcessNode processNode)
		{
			// The node is not checked for null here. A missing node or diagram context only
			// surfaces when ToInstruction is called.
			this.ProcessNode = processNode;
		}

		/// <summary>
		/// Converts the breakpoint to a debugging instruction.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public Instruction ToInstruction()
		{
			try
			{
				// The instruction is built from the owning process definition's Id and the node
				// Id, both converted to strings. Convert.ToString returns an empty string for a
				// null Id.
				return new Instruction(
					Convert.ToString(this.ProcessNode.DiagramContext.ProcessDefinition.Id),
					Convert.ToString(this.ProcessNode.Id));
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "converting a breakpoint to an instruction");

				throw;
			}
		}
	}
}
