/*
 * A step command with no state: both constructors only pass through to the base Command.
 */
using System.Xml.Linq;
namespace Debugging
{
	internal class StepForwardCommand : Command
	{
		public override CommandType CommandType
		{
			get
			{
				return CommandType.StepForward;
			}
		}
		public StepForwardCommand()
		{
		}
		internal StepForwardCommand(XElement commandElement, long commandInstanceId) : base(commandElement, commandInstanceId)
		{
		}
	}
}
