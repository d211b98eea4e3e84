/*
 * Base for reply commands: it keeps the id of the command being answered and adds it as an
 * attribute to the element that Command creates.
 */
using System.Xml.Linq;
namespace Debugging
{
	internal abstract class ResponseCommand : Command
	{
		public long ResponseForId { get; private set; }
		/// <summary>
		/// The caller supplies responseForId already read from the element.
		/// </summary>
		internal ResponseCommand(XElement commandElement, long commandInstanceId, long responseForId)
		: base(commandElement, commandInstanceId)
		{
			ResponseForId = responseForId;
		}

		protected ResponseCommand(long responseForId)
		{
			ResponseForId = responseForId;
		}

		protected override XElement CreateCommandElement()
		{
			var commandElement = base.CreateCommandElement();
			commandElement.Add(new XAttribute(ATTRIBUTE_RESPONSE_FOR_ID, ResponseForId));
			return commandElement;
		}
	}
}
