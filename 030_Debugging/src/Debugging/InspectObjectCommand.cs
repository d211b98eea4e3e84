/*
 * Carries a request to read named properties of the object at a path, and converts it to and from
 * XML. The public constructor builds it for sending. The internal one rebuilds it from a received
 * element. SerializeState writes the path as an attribute, plus a properties element with one
 * property child per requested name.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
namespace Debugging
{
	internal class InspectObjectCommand : Command
	{
		public override CommandType CommandType
		{
			get
			{
				return CommandType.InspectObject;
			}
		}
		public string ObjectPath { get; private set; }
		public IEnumerable<string> PropertiesToRetrieve { get; private set; }
		public InspectObjectCommand(string objectPath, IEnumerable<string> propertiesToRetrieve)
		{
			ObjectPath = objectPath;
			PropertiesToRetrieve = propertiesToRetrieve;
		}
		internal InspectObjectCommand(XElement commandElement, long commandInstanceId) : base(commandElement,
		commandInstanceId)
		{
			// A missing path attribute gives a null ObjectPath.
			ObjectPath = (string)commandElement.Attribute(ATTRIBUTE_OBJECT_PATH);
			var propertiesToRetrieve = new List<string>();
			// The search covers the whole command element, so property elements are found at any
			// depth. An element without a name attribute adds a null entry.
			foreach (var locationElement in commandElement.Descendants(ELEMENT_PROPERTY))
				propertiesToRetrieve.Add((string)locationElement.Attribute(ATTRIBUTE_NAME));
			PropertiesToRetrieve = propertiesToRetrieve;
		}

		protected override void SerializeState(XElement commandElement)
		{
			commandElement.Add(new XAttribute(ATTRIBUTE_OBJECT_PATH, ObjectPath));
			var propertiesElement = new XElement(ELEMENT_PROPERTIES);
			foreach (var locationProperty in PropertiesToRetrieve)
				propertiesElement.Add(new XElement(ELEMENT_PROPERTY, new XAttribute(ATTRIBUTE_NAME,
				locationProperty)));
			commandElement.Add(propertiesElement);
		}
	}
}
