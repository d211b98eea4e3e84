using System.Xml.Linq;
namespace Debugging
{
	/// <summary>
	/// Sent by a debug server that cannot bind its port, asking the older instance holding it to stop.
	/// </summary>
	internal class ShutdownCommand : Command
	{
		public override CommandType CommandType
		{
			get
			{
				return CommandType.Shutdown;
			}
		}

		public ShutdownCommand()
		{
		}

		internal ShutdownCommand(XElement commandElement, long commandInstanceId) : base(commandElement, commandInstanceId)
		{
		}
	}
}
