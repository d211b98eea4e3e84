/*
 * Reply to an attach command that carries a runtime checksum string as the Checksum attribute of
 * the command element. The public constructor links it to the attach command's id through
 * responseForId, and the internal constructor restores it from XML by reading that attribute.
 */
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Debugging;

internal class AttachResponseCommand : ResponseCommand
{
	private string _runtimeChecksum;

	public override Debugging.CommandType CommandType
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return Debugging.CommandType.AttachResponse;
		}
	}

	public string RuntimeChecksum
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return _runtimeChecksum;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private set
		{
			_runtimeChecksum = value;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public AttachResponseCommand(string runtimeChecksum, long responseForId)
		: base(responseForId)
	{
		RuntimeChecksum = runtimeChecksum;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal AttachResponseCommand(XElement commandElement, long commandInstanceId, long responseForId)
		: base(commandElement, commandInstanceId, responseForId)
	{
		RuntimeChecksum = XmlExtensions.RequiredAttribute(commandElement, ATTRIBUTE_CHECKSUM);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected override void SerializeState(XElement commandElement)
	{
		// XAttribute rejects a null value, so RuntimeChecksum must be set before serializing.
		commandElement.Add(new XAttribute(ATTRIBUTE_CHECKSUM, RuntimeChecksum));
	}
}
