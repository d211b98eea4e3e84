/*
 * A command with no state of its own: both constructors only pass through to the base Command.
 */
using System.Xml.Linq;
namespace Debugging
{
	internal class KeepAliveCommand : Command
	{
		public override CommandType CommandType
		{
			get
			{
				return CommandType.KeepAlive;
			}
		}
		public KeepAliveCommand()
		{
		}
		internal KeepAliveCommand(XElement commandElement, long commandInstanceId) : base(commandElement, commandInstanceId)
		{
		}
	}
}
