/*
 * Continue command with no state of its own: it serializes only the base Name and Id, and its
 * internal constructor lets Command.Deserialize rebuild it with the received id.
 */
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Debugging;

internal class ContinueCommand : Command
{
	public override Debugging.CommandType CommandType
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return Debugging.CommandType.Continue;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public ContinueCommand()
	{
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal ContinueCommand(XElement commandElement, long commandInstanceId)
		: base(commandElement, commandInstanceId)
	{
	}
}
