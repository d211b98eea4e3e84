/*
 * Reply carrying the Variable found for a member-value request. SerializeState writes it through
 * Variable.ToXml with the stored start index and ValueSerializer.DEFAULT_ENUMERABLE_COUNT, and the
 * XML constructor rebuilds it with Variable.FromXml.
 */
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Debugging;

internal class GetMemberValueResponseCommand : ResponseCommand
{
	/// <summary>
	/// Set only by the public constructor, so a reply rebuilt from XML keeps the default 0.
	/// </summary>
	private readonly int _startIndex;

	private Variable _memberValue;

	public override Debugging.CommandType CommandType
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return Debugging.CommandType.GetMemberValueResponse;
		}
	}

	public Variable MemberValue
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return _memberValue;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private set
		{
			_memberValue = value;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public GetMemberValueResponseCommand(Variable memberValue, int startIndex, long responseForId)
		: base(responseForId)
	{
		_startIndex = startIndex;
		MemberValue = memberValue;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal GetMemberValueResponseCommand(XElement commandElement, long commandInstanceId, long responseForId)
		: base(commandElement, commandInstanceId, responseForId)
	{
		// FromXml receives the root command element itself, not a child element.
		MemberValue = Variable.FromXml(commandElement);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected override void SerializeState(XElement commandElement)
	{
		commandElement.Add(MemberValue.ToXml(_startIndex, ValueSerializer.DEFAULT_ENUMERABLE_COUNT));
	}
}
