/*
 * Request for the variables visible in the current scope; it has no state beyond the base Name and
 * Id, and its internal constructor rebuilds it from XML with the received id.
 */
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Debugging;

internal class GetScopeVariablesCommand : Command
{
	public override Debugging.CommandType CommandType
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return Debugging.CommandType.GetScopeVariables;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public GetScopeVariablesCommand()
	{
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal GetScopeVariablesCommand(XElement commandElement, long commandInstanceId)
		: base(commandElement, commandInstanceId)
	{
	}
}
