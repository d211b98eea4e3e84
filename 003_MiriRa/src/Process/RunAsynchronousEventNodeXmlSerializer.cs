/*
 * Reads and writes a RunAsynchronousEventNode as an XML element, turning its effective date,
 * priority, event source variable, process property and input variable assignments into attributes
 * and child elements and back. Deserialize must resolve the process property before it can read
 * the input variables, because those variables are matched by name against that property's process
 * definition. Serialize writes the same attribute names that Deserialize reads. Both methods log
 * any exception with the node and process definition, then rethrow it.
 */
using Renravel.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using MiriRa.View;

namespace MiriRa.Process
{
	public class RunAsynchronousEventNodeXmlSerializer : ProcessNodeXmlSerializerBase
	{
		// Inheritance

		public override XName NodeName
		{ get { return "RunAsynchronousEventNode"; } }

		// Constructors

		public RunAsynchronousEventNodeXmlSerializer(IProcessDiagramContext processDiagramContext, IProcessNodeFactory processNodeFactory)
			: base(processDiagramContext, processNodeFactory)
		{
		}

		// Methods

		public override IProcessNode Deserialize(XElement serializedElement, IOperatingContext operatingContext)
		{
			try
			{
				// The node is created first and each attribute then fills one property, so a
				// missing or empty attribute leaves that property at its default.
				var processNode = ProcessNodeFactory.CreateNode<RunAsynchronousEventNode>(ProcessDiagramContext);

				// Effective Date
				var effectiveDateString = serializedElement.OptionalAttribute("EffectiveDate");
				if (effectiveDateString.IsNotEmpty())
				{
					processNode.EffectiveDate = ProcessDiagramContext.ParseExpression(effectiveDateString);
				}

				// Execution Priority
				var executionPriorityString = serializedElement.OptionalAttribute("Priority");
				if (executionPriorityString.IsNotEmpty())
				{
					processNode.ExecutionPriority = ProcessDiagramContext.ParseExpression(executionPriorityString);
				}

				// Event Source Variable
				var eventSourceVariableString = serializedElement.OptionalAttribute("EventSourceVariable");
				if (eventSourceVariableString.IsNotEmpty())
				{
					// The process property can only be resolved through the event source
					// variable's entity type, so it is read inside this branch; without an event
					// source variable the ProcessProperty attribute is ignored.
					var eventSourceVariable = ProcessDiagramContext.ParseExpression(eventSourceVariableString);
					processNode.EventSourceVariable = eventSourceVariable;

					// Process Property
					var processPropertyString = serializedElement.OptionalAttribute("ProcessProperty");
					if (processPropertyString.IsNotEmpty())
					{
						var processPropertyIdentifier = Identifier.Parse(processPropertyString);

						if (eventSourceVariable.DataType != null
							&& eventSourceVariable.DataType.IsEntity()
							&& eventSourceVariable.DataType.IsEntity())
						{
							// The entity's model definition is cast directly, so a model
							// definition that does not implement
							// IPropertiesProviderModelDefinition throws here and goes to the catch
							// block.
							var propertiesProviderModelDefinition = (IPropertiesProviderModelDefinition)eventSourceVariable.DataType.ModelDefinition;
							if (propertiesProviderModelDefinition != null)
							{
								// An id that matches none of the entity's process properties
								// leaves ProcessProperty null rather than failing.
								processNode.ProcessProperty = propertiesProviderModelDefinition.ProcessProperties.FirstOrDefault(property => property.Id == processPropertyIdentifier);
							}
						}
					}
				}

				// Input variables are only known through the resolved process definition, so when
				// the property could not be resolved any InputVariables element is skipped.
				if (processNode.ProcessProperty != null)
				{
					processNode.InputVariableAssignments = InputVariableAssignmentsFromXml(serializedElement, processNode.ProcessProperty.ProcessDefinition);
				}

				return processNode;
			}
			catch (Exception exception)
			{
				// The process definition's text is computed through ExceptionLogger.Try before
				// logging, and the bare throw rethrows the original exception with its stack
				// trace.
				var currentId = ExceptionLogger.Try(() => Convert.ToString(ProcessDiagramContext.ProcessDefinition));
				ExceptionLogger.LogException(exception, "deserializing [{0}] on [{1}]", NodeName, currentId);
				throw;
			}
		}

		public override XElement Serialize(IProcessNode node)
		{
			try
			{
				// A node of any other type fails this cast, and the failure is logged and rethrown
				// by the catch block.
				var runAsynchronousEventNode = (RunAsynchronousEventNode)node;

				var nodeElement = new XElement(NodeName);
				if (runAsynchronousEventNode.EventSourceVariable != null)
				{
					nodeElement.SetAttributeValue("EventSourceVariable", Convert.ToString(runAsynchronousEventNode.EventSourceVariable));
				}
				// XElement.SetAttributeValue with a null value writes no attribute, so a node
				// without a process property or effective date gets no attribute for it.
				nodeElement.SetAttributeValue("ProcessProperty", runAsynchronousEventNode.ProcessProperty.IfNotNull(process => process.Id, null));
				nodeElement.SetAttributeValue("EffectiveDate", runAsynchronousEventNode.EffectiveDate.IfNotNull(Convert.ToString));
				if (runAsynchronousEventNode.ExecutionPriority != null)
				{
					nodeElement.SetAttributeValue("Priority", Convert.ToString(runAsynchronousEventNode.ExecutionPriority));
				}

				InputVariableAssignmentsToXml(runAsynchronousEventNode, nodeElement);

				return nodeElement;
			}
			catch (Exception exception)
			{
				var currentId = ExceptionLogger.Try(() => Convert.ToString(node.DiagramContext.ProcessDefinition));
				var currentNodeId = ExceptionLogger.Try(() => Convert.ToString(node));
				ExceptionLogger.LogException(exception, "serializing [{0}] on [{1}]", currentNodeId, currentId);
				throw;
			}
		}

		/// <summary>
		/// Builds the assignments by matching each InputVariable element's Name to a member name
		/// among the definition's input variables; unknown or empty names are dropped.
		/// </summary>
		private Dictionary<IVariableDefinition, IExpression> InputVariableAssignmentsFromXml(XElement entityElement, IProcessDefinition processDefinition)
		{
			// Descendants searches at any depth and only the first InputVariables element is used.
			var inputVarsElement = entityElement.Descendants("InputVariables").FirstOrDefault();
			var inputVars = processDefinition.RetrieveInputVariables();

			var inputVariableAssignments = new Dictionary<IVariableDefinition, IExpression>();
			if (inputVarsElement != null
				&& inputVars != null)
			{
				foreach (var inputElement in inputVarsElement.Descendants("InputVariable"))
				{
					var outputVarName = inputElement.OptionalAttribute("Name");
					if (outputVarName.IsNotEmpty())
					{
						var outputVar = inputVars.FirstOrDefault(variableDefinition => variableDefinition.MemberName == outputVarName);
						if (outputVar != null)
						{
							var ioProperty = inputElement.OptionalAttribute("Value");
							var ioExpression = ProcessDiagramContext.ParseExpression(ioProperty);
							// The key is a clone of the definition's variable, not the shared
							// instance.
							inputVariableAssignments.Add((IVariableDefinition)((ICloneable)outputVar).Clone(), ioExpression);
						}
					}
				}
			}

			return inputVariableAssignments;
		}

		private void InputVariableAssignmentsToXml(RunAsynchronousEventNode runEventNode, XElement xmlElement)
		{
			// Only add an assignments element if we have any items to add
			if (runEventNode.InputVariableAssignments != null
				// Should not add element to xml if assignment is empty
				&& runEventNode.InputVariableAssignments.Any())
			{
				// The container element is added to the node before it is filled.
				var inputVarsElement = new XElement("InputVariables");
				xmlElement.Add(inputVarsElement);

				foreach (var inputVariableAssignment in runEventNode.InputVariableAssignments)
				{
					var inputVarElement = new XElement("InputVariable");
					var value = Convert.ToString(inputVariableAssignment.Value);
					inputVarsElement.Add(inputVarElement);
					inputVarElement.SetAttributeValue("Name", inputVariableAssignment.Key.MemberName);
					inputVarElement.SetAttributeValue("Value", value);
				}
			}
		}
	}
}
