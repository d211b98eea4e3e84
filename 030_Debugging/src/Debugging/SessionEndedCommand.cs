/*
 * A marker command with no state: both constructors only pass through to the base Command.
 */
using System.Xml.Linq;
namespace Debugging
{
	internal class SessionEndedCommand : Command
	{
		public override CommandType CommandType
		{
			get
			{
				return CommandType.SessionEnded;
			}
		}

		public SessionEndedCommand()
		{
		}

		internal SessionEndedCommand(XElement commandElement, long commandInstanceId) : base(commandElement, commandInstanceId)
		{
		}
	}
}
