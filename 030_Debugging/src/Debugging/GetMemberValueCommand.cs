/*
 * Requests the value found at a member path, with a start index that defaults to 0. Both travel as
 * the ObjectPath and StartIndex attributes of the command element, and the internal constructor
 * reads them back.
 */
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Debugging;

internal class GetMemberValueCommand : Command
{
	private string _memberPath;

	private int _startIndex;

	public override Debugging.CommandType CommandType
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return Debugging.CommandType.GetMemberValue;
		}
	}

	public string MemberPath
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return _memberPath;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private set
		{
			_memberPath = value;
		}
	}

	public int StartIndex
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return _startIndex;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			_startIndex = value;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public GetMemberValueCommand(string memberPath, int startIndex = 0)
	{
		MemberPath = memberPath;
		StartIndex = startIndex;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal GetMemberValueCommand(XElement commandElement, long commandInstanceId)
		: base(commandElement, commandInstanceId)
	{
		// A missing ObjectPath gives a null path, but the int cast throws if StartIndex is absent
		// or not an integer.
		MemberPath = (string)commandElement.Attribute(ATTRIBUTE_OBJECT_PATH);
		StartIndex = (int)commandElement.Attribute(ATTRIBUTE_START_INDEX);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected override void SerializeState(XElement commandElement)
	{
		// XAttribute throws on a null value, so MemberPath must be set before serializing.
		commandElement.Add(new XAttribute(ATTRIBUTE_OBJECT_PATH, MemberPath), new XAttribute(ATTRIBUTE_START_INDEX, StartIndex));
	}
}
