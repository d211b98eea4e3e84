/*
 * Converts execute-process nodes to and from XML elements. Deserialize asks the factory for a
 * node, reads its model variable expression, and resolves a model definition from the first
 * reference attribute it finds. Only when that model exists and provides properties does it read
 * the run type, process property, input and output variable assignments, target variable and
 * validation flag. Serialize writes the same data back, choosing the reference attribute from the
 * model type and grouping assignments under InputVariables and OutputVariables containers. Both
 * directions log any exception with the process definition for context and then rethrow it.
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
    using MiriRa.Common;
    using MiriRa.Entity;
    using MiriRa.Expression;
    using MiriRa.TypeDefinition;

    public class ExecuteProcessNodeXmlSerializer : ProcessNodeXmlSerializerBase
    {
        /// <summary>
        /// This name is both the root element that Serialize creates and the label used in the
        /// deserialization error log.
        /// </summary>
        public override XName NodeName => "ExecuteProcessNode";

        public ExecuteProcessNodeXmlSerializer(IProcessDiagramContext processDiagramContext, IProcessNodeFactory processNodeFactory)
            : base(processDiagramContext, processNodeFactory)
        {
        }

        public override IProcessNode Deserialize(XElement serializedElement, IOperatingContext operatingContext)
        {
            try
            {
                var node = ProcessNodeFactory.CreateNode<ExecuteProcessNode>(ProcessDiagramContext);
                // ModelVariableExpression is read first, and EntityVariableExpression only when
                // that attribute is missing or empty, so elements that use either name load the
                // same way.
                var modelDefinition = serializedElement.OptionalAttribute("ModelVariableExpression");
                if (string.IsNullOrEmpty(modelDefinition))
                {
                    modelDefinition = serializedElement.OptionalAttribute("EntityVariableExpression");
                }

                // When neither attribute has a value, ModelVariableExpression keeps whatever the
                // factory gave the node.
                if (string.IsNullOrEmpty(modelDefinition) == false)
                {
                    node.ModelVariableExpression = ProcessDiagramContext.ParseExpression(modelDefinition);
                }

                // The first non-empty value among EntityDefinition, ElementDefinition,
                // ViewDefinition and DataTransferDefinition wins. When none of them is present,
                // the node comes back with at most its expression set.
                var modelIdAttributeValue = DetermineReferenceAttributeValue(serializedElement);
                if (modelIdAttributeValue.IsEmpty() == false)
                {
                    // The lookup runs only on a non-empty id. If the model is not found, or is not
                    // an IPropertiesProviderModelDefinition, the `as` cast gives null and every
                    // later attribute is ignored.
                    var propertiesProviderEntityDefinition =
                                 ModelDefinitionServicesUtil.FindModelById(Identifier.Parse(modelIdAttributeValue)) as
                                     IPropertiesProviderModelDefinition;

                    if (propertiesProviderEntityDefinition != null)
                    {
                        node.ModelDefinition = propertiesProviderEntityDefinition;

                        // A missing or unrecognised value makes TryParse return false, so
                        // RunProcessType keeps its factory value and no exception is thrown.
                        if (Enum.TryParse(serializedElement.OptionalAttribute("ExecuteProcessType"),
                            out RunProcessType runProcessType))
                        {
                            node.RunProcessType = runProcessType;
                        }

                        var processId = serializedElement.OptionalAttribute("ProcessProperty");
                        if (processId.IsNotEmpty())
                        {
                            var expectedIdentifier = Identifier.Parse(processId);
                            var processProperty = propertiesProviderEntityDefinition.ProcessProperties.FirstOrDefault(
                                property => property.Id == expectedIdentifier);
                            // If the property is absent from the model, has no process definition,
                            // or the service cannot find that definition by id, the node returns
                            // at once. This early exit also skips the target variable and
                            // SuppressValidations assignments below.
                            if (processProperty == null || processProperty.ProcessDefinition == null ||
                                ProcessDefinitionService.Current.FindById(
                                    processProperty.ProcessDefinition.Id) == null)
                            {
                                return node;
                            }

                            node.ProcessProperty = processProperty;
                            var processDefinition = processProperty.ProcessDefinition;
                            // Each stored assignment is matched by member name against the process
                            // definition's current input variables, and the outputs below are
                            // matched the same way.
                            node.InputVariableAssignments = RetrieveElementVariableAssignments(
                                serializedElement, processDefinition.RetrieveInputVariables(),
                                "InputVariables", "InputVariable");

                            node.OutputVariableAssignments = RetrieveElementVariableAssignments(
                                serializedElement, processDefinition.RetrieveOutputVariables(),
                                "OutputVariables", "OutputVariable");
                        }

                        // This runs even when no ProcessProperty attribute is present, as long as
                        // the model definition resolved.
                        node.RegisterTargetVariableFromName(serializedElement.OptionalAttribute("VariableId"));
                        var suppressValidationsString = serializedElement.OptionalAttribute("SuppressValidations");
                        if (suppressValidationsString.IsEmpty() == false)
                        {
                            // bool.Parse accepts only "true" or "false" in any letter case. Any
                            // other text throws, and the catch block logs and rethrows it.
                            node.SuppressValidations = bool.Parse(suppressValidationsString);
                        }
                    }
                }

                return node;
            }
            catch (Exception e)
            {
                // The process definition text is built through ExceptionLogger.Try before logging.
                // The bare throw rethrows the original exception with its stack trace intact.
                var processDefinitionId = ExceptionLogger.Try(() => Convert.ToString(ProcessDiagramContext.ProcessDefinition));
                ExceptionLogger.LogException(e, "deserializing [{0}] on [{1}]", NodeName, processDefinitionId);
                throw;
            }
        }

        public override XElement Serialize(IProcessNode node)
        {
            try
            {
                Guard.NullArgument(node);
                // A node of any other type fails this cast, and the catch block logs and rethrows
                // the error.
                var executeProcessNode = (ExecuteProcessNode) node;
                var result = new XElement(NodeName);

                if (executeProcessNode.ModelDefinition != null)
                {
                    // Only the attribute matching the model type is written, which mirrors
                    // DetermineReferenceAttributeValue on load. Element and Schema both map to
                    // ElementDefinition. The four types that break here, and any type not listed,
                    // write no reference, so Deserialize would restore such a node without a model
                    // or any of the properties that depend on it.
                    switch (executeProcessNode.ModelDefinition.ModelType)
                    {
                        case ModelType.Enumeration:
                        case ModelType.Process:
                        case ModelType.CalculatedElement:
                        case ModelType.SchemaElement:
                            break;

                        case ModelType.BusinessEntity:
                            result.SetAttributeValue("EntityDefinition", executeProcessNode.ModelDefinition.Id);
                            break;

                        case ModelType.Element:
                        case ModelType.Schema:
                            result.SetAttributeValue("ElementDefinition", executeProcessNode.ModelDefinition.Id);
                            break;

                        case ModelType.View:
                            result.SetAttributeValue("ViewDefinition", executeProcessNode.ModelDefinition.Id);
                            break;

                        case ModelType.DataTransferObject:
                            result.SetAttributeValue("DataTransferDefinition",
                                executeProcessNode.ModelDefinition.Id);
                            break;
                    }
                }

                result.SetAttributeValue("ProcessProperty",
                    executeProcessNode.ProcessProperty.IfNotNull(property => property.Id));
                // The enum is written as its name, which Enum.TryParse in Deserialize reads back.
                result.SetAttributeValue("ExecuteProcessType", executeProcessNode.RunProcessType);
                result.SetAttributeValue("VariableId", executeProcessNode.TargetVariable);
                // The bool is written as "true" or "false", which bool.Parse in Deserialize
                // accepts.
                result.SetAttributeValue("SuppressValidations", executeProcessNode.SuppressValidations);

                // Only the ModelVariableExpression name is written. The EntityVariableExpression
                // fallback exists only on the reading side.
                if (executeProcessNode.ModelVariableExpression != null)
                {
                    // The expression is stored in its text form and turned back into an expression
                    // by ParseExpression when the element is loaded.
                    result.SetAttributeValue("ModelVariableExpression",
                        executeProcessNode.ModelVariableExpression);
                }

                SerializeVariableAssignments("InputVariables", "InputVariable",
                    executeProcessNode.InputVariableAssignments, result);

                SerializeVariableAssignments("OutputVariables", "OutputVariable",
                    executeProcessNode.OutputVariableAssignments, result);

                return result;
            }
            catch (Exception e)
            {
                var processDefinitionId = ExceptionLogger.Try(() => Convert.ToString(node.DiagramContext.ProcessDefinition));
                var nodeId = ExceptionLogger.Try(() => Convert.ToString(node));
                ExceptionLogger.LogException(e, "serializing [{0}] on [{1}]", nodeId, processDefinitionId);
                throw;
            }
        }

        /// <summary>
        /// Checks the four reference attributes in a fixed priority order. For example, an element
        /// that carries both EntityDefinition and ViewDefinition resolves to the entity id.
        /// </summary>
        private string DetermineReferenceAttributeValue(XElement o)
        {
            string result = o.OptionalAttribute("EntityDefinition");
            if (result.IsEmpty())
            {
                result = o.OptionalAttribute("ElementDefinition");

                if (result.IsEmpty())
                {
                    result = o.OptionalAttribute("ViewDefinition");
                }

                if (result.IsEmpty())
                {
                    result = o.OptionalAttribute("DataTransferDefinition");
                }
            }

            return result;
        }

        /// <summary>
        /// Adds a container under node only when there is at least one assignment, so a null or
        /// empty dictionary leaves no trace. Each entry becomes a child element with the key's
        /// MemberName as Name and the expression text as Value.
        /// </summary>
        private void SerializeVariableAssignments(
                                string containerNodeName, string variableAssignmentNodeName,
                                Dictionary<IVariableDefinition, IExpression> variableAssignments, XElement node)
        {
            if ((variableAssignments != null) && variableAssignments.Any())
            {
                var containerNode = new XElement(containerNodeName);
                node.Add(containerNode);
                foreach (var variableAssignment in variableAssignments)
                {
                    var variableNode = new XElement(variableAssignmentNodeName);
                    // Convert.ToString returns an empty string for a null expression. Because the
                    // reader skips blank values, such an assignment is dropped when the element is
                    // loaded again.
                    var value = Convert.ToString(variableAssignment.Value);

                    containerNode.Add(variableNode);
                    variableNode.SetAttributeValue("Name", variableAssignment.Key.MemberName);
                    variableNode.SetAttributeValue("Value", value);
                }
            }
        }

        /// <summary>
        /// Always returns a dictionary. It is empty when the container element is missing or when
        /// no variable definitions are supplied.
        /// </summary>
        private Dictionary<IVariableDefinition, IExpression> RetrieveElementVariableAssignments(
                                XElement element, IEnumerable<IVariableDefinition> variableDefinitions,
                                string containerNodeName, string variableAssignmentNodeName)
        {
            // Descendants searches at any depth, and only the first matching container in document
            // order is used.
            var inputVariableNode = element.Descendants(containerNodeName).FirstOrDefault();
            var variableAssignments = new Dictionary<IVariableDefinition, IExpression>();
            if ((inputVariableNode != null) && (variableDefinitions != null))
            {
                foreach (XElement variableAssignmentElement in inputVariableNode.Descendants(variableAssignmentNodeName))
                {
                    var variableName = variableAssignmentElement.RequiredAttribute("Name");
                    var variableDefinition =
                                    variableDefinitions.FirstOrDefault(definition =>
                                                                         definition.MemberName == variableName);
                    // Saved names that no longer match a current variable definition are dropped
                    // silently, so assignments for renamed or removed variables disappear on load.
                    if (variableDefinition != null)
                    {
                        var value = variableAssignmentElement.OptionalAttribute("Value");
                        if (string.IsNullOrWhiteSpace(value) == false)
                        {
                            var expression = ProcessDiagramContext.ParseExpression(value);
                            // The dictionary key is a clone of the matched definition, not the
                            // definition object from the process definition.
                            variableAssignments.Add((IVariableDefinition) variableDefinition.Clone(), expression);
                        }
                    }
                }
            }

            return variableAssignments;
        }
    }
}
