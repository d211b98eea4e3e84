/*
 * Detach command with no state of its own: it serializes only the base Name and Id, and its
 * internal constructor lets Command.Deserialize rebuild it with the received id.
 */
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Debugging;

internal class DetachCommand : Command
{
	public override Debugging.CommandType CommandType
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return Debugging.CommandType.Detach;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public DetachCommand()
	{
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal DetachCommand(XElement commandElement, long commandInstanceId)
		: base(commandElement, commandInstanceId)
	{
	}
}
