/*
 * Replies to an inspect request with a list of Variable values, written under a properties
 * element. Each value is serialized with a depth of 0 and the default enumerable count.
 */
using System.Collections.Generic;
using System.Xml.Linq;
namespace Debugging
{
	internal class InspectObjectResponseCommand : ResponseCommand
	{
		public override CommandType CommandType
		{
			get
			{
				return CommandType.InspectObjectResponse;
			}
		}
		public IEnumerable<Variable> PropertyValues { get; private set; }

		public InspectObjectResponseCommand(IEnumerable<Variable> propertyValues, long responseForId)
		: base(responseForId)
		{
			PropertyValues = propertyValues;
		}

		internal InspectObjectResponseCommand(XElement commandElement, long commandInstanceId, long
		responseForId) : base(commandElement, commandInstanceId, responseForId)
		{
			var propertyValues = new List<Variable>();
			var propertiesElement = commandElement.Element(ELEMENT_PROPERTIES);
			// An absent properties element leaves PropertyValues empty instead of failing. Any
			// variable element below it, at any depth, is parsed.
			if (propertiesElement != null)
				foreach (var variableElement in propertiesElement.Descendants(ELEMENT_VARIABLE))
					propertyValues.Add(Variable.FromXml(variableElement));
			PropertyValues = propertyValues;
		}

		protected override void SerializeState(XElement commandElement)
		{
			var valuesElement = new XElement(ELEMENT_PROPERTIES);
			foreach (var propertyValue in PropertyValues)
				valuesElement.Add(propertyValue.ToXml(0, ValueSerializer.DEFAULT_ENUMERABLE_COUNT));
			commandElement.Add(valuesElement);
		}
	}
}
