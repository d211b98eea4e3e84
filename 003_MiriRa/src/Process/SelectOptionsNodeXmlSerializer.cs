 /*
  * Reads and writes a select-options process node as an XML element, adding its own attributes to
  * those handled by the lookup base serializer. Deserialize lets the base build the node, then
  * reads the select field variable, the display expression, the optional value property id and the
  * optional source list. Serialize writes the same attributes back. The two protected overrides
  * exchange the node's source type with the base class as an id string. Both entry points log a
  * failure with the process definition and rethrow.
  */
 using System;
 using System.Linq;
 using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;
 using MiriRa.BoundedContext;
 using MiriRa.Entity;
 using MiriRa.Expression;
 using MiriRa.TypeDefinition;
 using MiriRa.VariableDefinition;

namespace MiriRa.Process
{
	public class SelectOptionsNodeXmlSerializer : LookupNodeXmlSerializer<SelectOptionsNode>
	{
		protected const string ATTRIBUTE_DISPLAY_PROPERTY = "DisplayProperty";
		protected const string ATTRIBUTE_IS_LIST_SOURCE = "IsListSource";
		protected const string ATTRIBUTE_SELECT_FIELD_VARIABLE_ID = "SelectFieldVariableId";
		protected const string ATTRIBUTE_SOURCE_LIST = "SourceList";
		protected const string ATTRIBUTE_VALUE_PROPERTY_ID = "ValuePropertyId";
		/// <summary>
		/// Used only by SetNodeSource to resolve the stored source type id.
		/// </summary>
		private readonly ITypeDefinitionService typeDefinitionService;

		public override XName NodeName => "SelectOptionsNode";

		public SelectOptionsNodeXmlSerializer(
			IProcessDiagramContext processDiagramContext,
			IProcessNodeFactory processNodeFactory,
			ITypeDefinitionService typeDefinitionService
		)
			: base(processDiagramContext, processNodeFactory)
		{
			this.typeDefinitionService = typeDefinitionService;
		}

		public override IProcessNode Deserialize(XElement serializedElement, IOperatingContext operatingContext)
		{
			try
			{
				var node = base.Deserialize(serializedElement, operatingContext) as SelectOptionsNode;
				if (node != null)
				{
					node.SelectFieldVariable = ProcessDiagramContext.ParseExpression(serializedElement.RequiredAttribute(ATTRIBUTE_SELECT_FIELD_VARIABLE_ID));

					// The DisplayProperty attribute is read only when the source type's model
					// exposes properties.
					if (node.SourceTypeDefinition?.ModelDefinition is IPropertiesProviderModelDefinition sourceEntityModelDefinition)
					{
						// The display expression is parsed in a scope that starts with the static
						// variables whose data type is in the global namespace.
						var variables = new VariableDefinitionCollection(node.DiagramContext.VariableDefinitions.Where(variable => variable.IsStatic && variable.DataType.Namespace == NamespaceInfo.Global));

						// List-typed simple properties are left out of the scope, so the
						// expression can name only single-valued members.
						foreach (var property in sourceEntityModelDefinition.Properties.SimpleProperties.Where(property => !property.DataType.IsList()))
						{
							variables.DefineVariable(property.Name, property.DataType, VariableType.Member);
						}

						foreach (var property in sourceEntityModelDefinition.Properties.ChildEntityProperties.Where(property => !property.IsList))
						{
							// Each non-list child entity property becomes a member typed by an
							// adapter over the child entity definition.
							variables.DefineVariable(property.Name, property.ChildEntityDefinition.CreateTypeDefinitionAdapter(operatingContext), VariableType.Member);
						}

						node.DisplayProperty = ExpressionParser.Current.Parse(serializedElement.RequiredAttribute(ATTRIBUTE_DISPLAY_PROPERTY), variables, operatingContext);
					}

					// A missing or empty attribute leaves ValuePropertyId as the base set it.
					if (!serializedElement.OptionalAttribute(ATTRIBUTE_VALUE_PROPERTY_ID).IsEmpty())
					{
						node.ValuePropertyId = Identifier.Parse(serializedElement.RequiredAttribute(ATTRIBUTE_VALUE_PROPERTY_ID));
					}

					// This defaults to false when the attribute is absent. When it is true,
					// SourceList becomes required and is parsed against the diagram's full
					// variable set rather than the member scope.
					node.IsListSource = serializedElement.OptionalAttribute(ATTRIBUTE_IS_LIST_SOURCE, false);

					if (node.IsListSource)
					{
						var list = serializedElement.RequiredAttribute(ATTRIBUTE_SOURCE_LIST);
						node.SourceList = ExpressionParser.Current.Parse(list, node.DiagramContext.VariableDefinitions, operatingContext);
					}
				}
				return node;
			}
			catch (Exception ex)
			{
				// The process definition is described through ExceptionLogger.Try before logging,
				// and throw rethrows the original exception.
				var currentlyDeserializing = ExceptionLogger.Try(() => Convert.ToString(ProcessDiagramContext.ProcessDefinition));
				ExceptionLogger.LogException(ex, "deserializing [{0}] on [{1}]", NodeName, currentlyDeserializing);
				throw;
			}
		}

		public override XElement Serialize(IProcessNode processNode)
		{
			try
			{
				// Any other node type fails this cast, and the failure is logged and rethrown
				// below.
				var node = (SelectOptionsNode)processNode;
				var element = base.Serialize(processNode);
				element.Add(new XAttribute(ATTRIBUTE_SELECT_FIELD_VARIABLE_ID, node.SelectFieldVariable));
				element.Add(new XAttribute(ATTRIBUTE_DISPLAY_PROPERTY, node.DisplayProperty));
				if (node.ValuePropertyId != null)
				{
					element.Add(new XAttribute(ATTRIBUTE_VALUE_PROPERTY_ID, node.ValuePropertyId));
				}
				// Both attributes are written only when true, and an absent IsListSource reads
				// back as false.
				if (node.IsListSource)
				{
					element.Add(new XAttribute(ATTRIBUTE_IS_LIST_SOURCE, node.IsListSource));
					element.Add(new XAttribute(ATTRIBUTE_SOURCE_LIST, node.SourceList));
				}

				return element;
			}
			catch (Exception ex)
			{
				var currentlyDeserializing = ExceptionLogger.Try(() => Convert.ToString(processNode.DiagramContext.ProcessDefinition));
				ExceptionLogger.LogException(ex, "serializing [{0}] on [{1}]", NodeName, currentlyDeserializing);
				throw;
			}
		}

		/// <summary>
		/// Throws a NullReferenceException if SourceTypeDefinition is null.
		/// </summary>
		protected override string GetLookupSource(SelectOptionsNode selectOptionsNode) => selectOptionsNode.SourceTypeDefinition.Id.Value;

		protected override void SetNodeSource(SelectOptionsNode lookupNode, string sourceType)
		{
			// The as cast yields null when the found type is not an IComplexTypeDefinition.
			// Deserialize then skips parsing DisplayProperty.
			lookupNode.SourceTypeDefinition = this.typeDefinitionService.FindById(Identifier.Parse(sourceType)) as IComplexTypeDefinition;
		}
	}
}
