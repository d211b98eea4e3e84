/*
 * A step-out command with no payload; both constructors only pass through to Command.
 */
using System.Xml.Linq;
namespace Debugging
{
	internal class StepOutCommand : Command
	{
		public override CommandType CommandType
		{
			get
			{
				return CommandType.StepOut;
			}
		}
		public StepOutCommand()
		{
		}
		internal StepOutCommand(XElement commandElement, long commandInstanceId) : base(commandElement, commandInstanceId)
		{
		}
	}
}
