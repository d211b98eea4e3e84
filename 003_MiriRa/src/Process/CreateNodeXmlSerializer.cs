/*
 * Reads and writes Create nodes as CreateNode XML elements. Deserialize reads IsDynamic, an
 * optional dynamic type provider expression, the DataType identifier and the target variable; when
 * the type is found, it rebuilds the property assignments from the Properties element. Serialize
 * writes the same attributes back and adds a Property element for each assignment that has a
 * value. Both methods log failures with the node name and process definition, then rethrow the
 * original exception.
 */
namespace MiriRa.Process
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml.Linq;
	using Renravel.Common;
	using Renravel.Common.Identifiers;
	using Renravel.Common.Utility;
	using MiriRa.BoundedContext;
	using MiriRa.Expression;
	using MiriRa.TypeDefinition;
	using Unity;

	public class CreateNodeXmlSerializer : ProcessNodeXmlSerializerBase
	{
		[Dependency]
		public ITypeDefinitionService TypeDefinitionService { get; set; }

		public override XName NodeName => "CreateNode";

		public CreateNodeXmlSerializer(IProcessDiagramContext processDiagramContext,
			IProcessNodeFactory processNodeFactory)
			: base(processDiagramContext, processNodeFactory)
		{
		}

		public override IProcessNode Deserialize(XElement serializedElement, IOperatingContext operatingContext)
		{
			try
			{
				var createNode = this.ProcessNodeFactory.CreateNode<CreateNode>(this.ProcessDiagramContext);

				// IsDynamic defaults to false when the attribute is absent, which matches
				// Serialize writing it only when it is true.
				createNode.IsDynamic = serializedElement.OptionalAttribute("IsDynamic", false);
				var dynamicTypeProviderExpression = serializedElement.OptionalAttribute("DynamicTypeProvider");

				if (dynamicTypeProviderExpression.IsNotEmpty())
				{
					createNode.DynamicTypeProvider = this.ProcessDiagramContext.ParseExpression(dynamicTypeProviderExpression);
				}


				var dataType = serializedElement.OptionalAttribute("DataType");

				// An absent or empty DataType leaves both TypeDefinition and Properties unset.
				// Serialize writes an empty DataType for a node with no type, so such nodes read
				// back the same way.
				if (!string.IsNullOrEmpty(dataType))
				{
					var typeDefinitionId = Identifier.Parse(dataType);
					var typeDefinition = this.TypeDefinitionService.FindById(typeDefinitionId);
					
					if (typeDefinition != null)
					{
						createNode.TypeDefinition = typeDefinition;
						createNode.Properties = this.GetVariableItemsFromSerializedElement(
							serializedElement, typeDefinition);
					}
					else
					{
						// When the identifier is not found, the node gets a missing-type
						// placeholder instead, and no properties are read.
						TypeDefinitionService.CreateMissingType(typeDefinitionId);
						createNode.TypeDefinition = TypeDefinitionService.CreateMissingType(typeDefinitionId);
					}
				}

				createNode.RegisterTargetVariableFromName(serializedElement.OptionalAttribute("Variable"));

				return createNode;
			}
			catch (Exception ex)
			{
				var processDefinition = ExceptionLogger.Try(() => Convert.ToString(this.ProcessDiagramContext.ProcessDefinition));
				ExceptionLogger.LogException(ex, "deserializing [{0}] on [{1}]", this.NodeName, processDefinition);
				throw;
			}
		}

		public override XElement Serialize(IProcessNode node)
		{
			try
			{
				var createNode = (CreateNode) node;

				var xmlNode = new XElement(this.NodeName);
				xmlNode.SetAttributeValue("Variable", createNode.TargetVariable);
				xmlNode.SetAttributeValue("DataType", createNode.TypeDefinition == null
					? string.Empty
					: createNode.TypeDefinition.Id.Value);

				if (createNode.IsDynamic)
				{
					xmlNode.SetAttributeValue("IsDynamic", true);
					xmlNode.SetAttributeValue("DynamicTypeProvider", createNode.DynamicTypeProvider);
				}

				var properties = new XElement("Properties");

				// Assignments whose Value is null are dropped here, so after a round trip those
				// members come back with a null value from GetVariableItemsFromSerializedElement.
				if (createNode.Properties != null)
				{
					foreach (var variableAssignmentItem in createNode.Properties)
					{
						if (variableAssignmentItem.Value != null)
						{
							var property = new XElement("Property");
							property.SetAttributeValue("Name", variableAssignmentItem.Name);
							property.SetValue(Convert.ToString(variableAssignmentItem.Value));
							properties.Add(property);
						}
					}
				}

				xmlNode.Add(properties);
				return xmlNode;
			}
			catch (Exception ex)
			{
				var processDefinition = ExceptionLogger.Try(() => Convert.ToString(node.DiagramContext.ProcessDefinition));
				var name = ExceptionLogger.Try(() => Convert.ToString(node));
				ExceptionLogger.LogException(ex, "serializing [{0}] on [{1}]", name, processDefinition);
				throw;
			}
		}

		/// <summary>
		/// Takes the first Properties element found at any depth and maps each descendant's Name
		/// attribute to its text. Elements with empty text are skipped, and a repeated Name makes
		/// Dictionary.Add throw, which Deserialize logs and rethrows.
		/// </summary>
		private static Dictionary<string, string> GetSerializedElementDictionary(XElement serializedElement)
		{
			var propertiesElement =
				serializedElement.Descendants("Properties").FirstOrDefault();

			var propertiesDictionary = new Dictionary<string, string>();

			if (propertiesElement != null)
			{
				var nodeElements = propertiesElement.Descendants();

				foreach (var nodeElement in nodeElements)
				{
					if (!string.IsNullOrEmpty(nodeElement.Value))
					{
						propertiesDictionary.Add(nodeElement.RequiredAttribute("Name"), nodeElement.Value);
					}
				}
			}

			return propertiesDictionary;
		}

		private IEnumerable<VariableAssignmentItem> GetVariableItemsFromSerializedElement(XElement serializedElement,
			ITypeDefinition typeDefinition)
		{
			var serializedProperties = GetSerializedElementDictionary(serializedElement);

			var variableAssignmentItems = new List<VariableAssignmentItem>();

			// Items are built from the type, not from the XML. Each initialization member, ordered
			// by name, gets an item whose value is filled only if a serialized property matches,
			// so XML entries for unknown members are ignored. With no initialization members, a
			// type using AssignTypeToValue gets a single Value item, and any other type yields an
			// empty list.
			if (typeDefinition.InitializationMembers.Any())
			{
				foreach (var member in typeDefinition.InitializationMembers.OrderBy(member=> member.MemberName))
				{
					var variableItem = new VariableAssignmentItem(typeDefinition, member.MemberName, null);
					var assignementWithValue = TryResetVariableItemValueFromSerializedElement(variableItem, serializedProperties);
					variableAssignmentItems.Add(assignementWithValue);
				}
			}
			else if (typeDefinition.TypeInitializationMode == TypeInitializationMode.AssignTypeToValue)
			{
				var valueItem = new VariableAssignmentItem(new IdentifierExpression("Value"), null);
				var assignementWithValue = TryResetVariableItemValueFromSerializedElement(valueItem, serializedProperties);
				variableAssignmentItems.Add(assignementWithValue);
			}

			return variableAssignmentItems;
		}

		/// <summary>
		/// Looks the item up by the string form of its Name and, on a match, parses the stored text
		/// into an expression. For example, a member Age with a Property Name="Age" gets its text
		/// parsed, while a member with no entry keeps its null value.
		/// </summary>
		private VariableAssignmentItem TryResetVariableItemValueFromSerializedElement(
			VariableAssignmentItem variableItem, Dictionary<string, string> serializedElement)
		{

			if (serializedElement.TryGetValue(Convert.ToString(variableItem.Name), out var value))
			{
				variableItem.Value = this.ProcessDiagramContext.ParseExpression(value);
			}

			return variableItem;
		}

	}
}
