/*
 * Reply listing the variables available in the current scope. SerializeState writes a Variables
 * element holding each variable's XML, and the XML constructor collects the Variable elements
 * under Variables back into a list.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Debugging;

internal class GetScopeVariablesResponseCommand : ResponseCommand
{
	private IEnumerable<Variable> _availableVariables;

	public override Debugging.CommandType CommandType
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return Debugging.CommandType.GetScopeVariablesResponse;
		}
	}

	public IEnumerable<Variable> AvailableVariables
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return _availableVariables;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private set
		{
			_availableVariables = value;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public GetScopeVariablesResponseCommand(IEnumerable<Variable> availableVariables, long responseForId)
		: base(responseForId)
	{
		AvailableVariables = availableVariables;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal GetScopeVariablesResponseCommand(XElement commandElement, long commandInstanceId, long responseForId)
		: base(commandElement, commandInstanceId, responseForId)
	{
		List<Variable> variables = new List<Variable>();
		// This is a plain Element lookup, so a reply without a Variables element gives an empty
		// list instead of failing.
		XElement variablesElement = commandElement.Element(ELEMENT_VARIABLES);
		if (variablesElement != null)
		{
			// Descendants matches Variable elements at any depth below Variables, not only direct
			// children.
			foreach (XElement variableElement in variablesElement.Descendants(ELEMENT_VARIABLE))
			{
				variables.Add(Variable.FromXml(variableElement));
			}
		}
		AvailableVariables = variables;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected override void SerializeState(XElement commandElement)
	{
		XElement variablesElement = new XElement(ELEMENT_VARIABLES);
		foreach (Variable variable in AvailableVariables)
		{
			// Each variable is written from start index 0 with
			// ValueSerializer.DEFAULT_ENUMERABLE_COUNT, and AvailableVariables must be non-null.
			variablesElement.Add(variable.ToXml(0, ValueSerializer.DEFAULT_ENUMERABLE_COUNT));
		}
		commandElement.Add(variablesElement);
	}
}
