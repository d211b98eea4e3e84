/*
 * Reads and writes the XML form of a node that builds UI parameters: a view definition, one of its
 * process properties, and parameter values for that property's process. Deserialize resolves the
 * saved identifiers back to live model objects and fills the node in a fixed order: view, then
 * property, then parameters. Each later step runs only if the earlier lookup succeeded, so an
 * unknown id leaves the rest unset without raising an error. Serialize writes the same attributes
 * under the same nesting, so a node saved and reloaded keeps its view, property and non-null
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.View;

namespace MiriRa.Process
{
	public class CreateUiParametersNodeXmlSerializer : ProcessNodeXmlSerializerBase
	{
		public  override XName NodeName => (XName)"CreateUiParametersNode";

		public CreateUiParametersNodeXmlSerializer(IProcessDiagramContext processDiagramContext, IProcessNodeFactory processNodeFactory)
			: base(processDiagramContext, processNodeFactory) { }

		public override IProcessNode Deserialize(XElement serializedElement, IOperatingContext operatingContext)
		{
			try
			{
				var createUiParametersNode = ProcessNodeFactory.CreateNode<CreateUiParametersNode>(ProcessDiagramContext);

				var viewDefinitionIdentifierText = serializedElement.OptionalAttribute("ViewDefinition");

				if (viewDefinitionIdentifierText.IsNotEmpty())
				{
					// The identifier is looked up across the model and cast to a view container;
					// anything else, or no match, yields null and the node is left without a view.
					var viewDefinition = ModelDefinitionServicesUtil.FindModelById(Identifier.Parse(viewDefinitionIdentifierText)) as IViewElementContainerDefinition;

					if (viewDefinition != null)
					{
						createUiParametersNode.ViewElementContainer = viewDefinition;

						var serializedProcessProperty = serializedElement.OptionalAttribute("ProcessProperty");

						if (serializedProcessProperty != null)
						{
							var processPropertyIdentifier = Identifier.Parse(serializedProcessProperty);
							// The property is matched by Id only among this view's own process
							// properties, so an id from another view leaves ProcessProperty null.
							createUiParametersNode.ProcessProperty = viewDefinition.ProcessProperties.FirstOrDefault(property => property.Id == processPropertyIdentifier);

							if (createUiParametersNode.ProcessProperty != null)
								createUiParametersNode.Parameters = GetParameterAssignmentItems(serializedElement, createUiParametersNode.ProcessProperty.ProcessDefinition);
						}
					}
				}

				// The target variable is registered even when the view or property could not be
				// resolved.
				createUiParametersNode.RegisterTargetVariableFromName(serializedElement.OptionalAttribute("Variable"));

				return createUiParametersNode;
			}
			catch (Exception e)
			{
				var currentProcessDefinition = ExceptionLogger.Try(() => Convert.ToString(ProcessDiagramContext.ProcessDefinition));

				ExceptionLogger.LogException(e, "deserializing [{0}] on [{1}]", NodeName, currentProcessDefinition);

				// A bare throw rethrows the original exception with its stack trace after the
				// failure has been logged with the node name and process definition.
				throw;
			}
		}

		public override XElement Serialize(IProcessNode processNode)
		{
			try
			{
				var createUiParametersNode = (CreateUiParametersNode)processNode;

				var processNodeElement = new XElement(NodeName);

				// The target variable is written on every node, even one with no view assigned.
				processNodeElement.SetAttributeValue("Variable", createUiParametersNode.TargetVariable);

				if (createUiParametersNode.ViewElementContainer != null)
				{
					processNodeElement.SetAttributeValue("ViewDefinition", createUiParametersNode.ViewElementContainer.Id.Value);

					if (createUiParametersNode.ProcessProperty != null)
					{
						processNodeElement.SetAttributeValue("ProcessProperty", createUiParametersNode.ProcessProperty.Id);

						// A Parameters element is added only when the list has items.
						if (createUiParametersNode.Parameters.IsNotEmpty())
						{
							var parametersElement = new XElement("Parameters");

							foreach (var parameterAssignmentItem in createUiParametersNode.Parameters)
								if (parameterAssignmentItem.Value != null)
								{
									var parameterElement = new XElement("Parameter");
									parameterElement.SetAttributeValue("Name", parameterAssignmentItem.Name);
									// The value expression is stored as its string text;
									// GetParameterAssignmentItems parses it back through
									// ProcessDiagramContext.ParseExpression.
									parameterElement.SetAttributeValue("Value", Convert.ToString(parameterAssignmentItem.Value));
									parametersElement.Add(parameterElement);
								}

							processNodeElement.Add(parametersElement);
						}
					}
				}

				return processNodeElement;
			}
			catch (Exception e)
			{
				var processDefinition = ExceptionLogger.Try(() => Convert.ToString(processNode.DiagramContext.ProcessDefinition));
				var serializedProcessNode = ExceptionLogger.Try(() => Convert.ToString(processNode));

				ExceptionLogger.LogException(e, "serializing [{0}] on [{1}]", serializedProcessNode, processDefinition);

				throw;
			}
		}

		/// <summary>
		/// Builds the assignments from the first Parameters element found anywhere under the node
		/// element. It returns an empty list when that element is missing or the process yields no
		/// input variables.
		/// </summary>
		private List<ParameterAssignmentItem> GetParameterAssignmentItems(XElement serializedElement, IProcessDefinition processDefinition)
		{
			var parametersElement = serializedElement.Descendants("Parameters").FirstOrDefault();

			var inputVariables = processDefinition?.RetrieveInputVariables();

			var parametersList = new List<ParameterAssignmentItem>();
			if (parametersElement != null && inputVariables != null)
			{
				foreach (var parameterElement in parametersElement.Descendants("Parameter"))
				{
					var parameterName = parameterElement.OptionalAttribute("Name");

					// A saved name is kept only if it matches the MemberName of a current input
					// variable. For example, if "Amount" is no longer an input of the process, it
					// is silently discarded.
					if (parameterName.IsNotEmpty() && inputVariables.FirstOrDefault(variableDefinition => variableDefinition.MemberName == parameterName) != null)
					{
						var value = parameterElement.OptionalAttribute("Value");
						var parsedExpression = ProcessDiagramContext.ParseExpression(value);

						var parameterAssignmentItem = new ParameterAssignmentItem(processDefinition, parameterName, parsedExpression);

						parametersList.Add(parameterAssignmentItem);
					}
				}
			}

			return parametersList;
		}
	}
}
