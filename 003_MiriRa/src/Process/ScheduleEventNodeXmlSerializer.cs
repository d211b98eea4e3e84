/*
 * Converts a schedule event node to and from an XML element named ScheduleEventNode. Serialize
 * writes the effective date, the event source, the process property id and the optional user
 * variable as attributes. It then writes the input assignments as an InputVariables child holding
 * one InputVariable per assignment, each with Name and Value. Deserialize reverses this in a fixed
 * order. The event source is parsed first, because the process property id is resolved against
 * that entity's process properties. Input assignments are read back only when that property
 * resolved, because their names are matched against its process definition's input variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    public class ScheduleEventNodeXmlSerializer : ProcessNodeXmlSerializerBase
    {
        public override XName NodeName => "ScheduleEventNode";

        public ScheduleEventNodeXmlSerializer(IProcessDiagramContext processDiagramContext,
            IProcessNodeFactory processNodeFactory) : base(processDiagramContext, processNodeFactory)
        {
        }

        public override IProcessNode Deserialize(XElement serializedElement, IOperatingContext operatingContext)
        {
            try
            {
                // The node is created through the factory for the current diagram context and then
                // filled in place.
                var scheduleEventNode = ProcessNodeFactory.CreateNode<ScheduleEventNode>(ProcessDiagramContext);
                InternalDeserializeScheduleEventNode(serializedElement, scheduleEventNode);
                return scheduleEventNode;
            }
            catch (Exception exception)
            {
                var context = ExceptionLogger.Try(() => Convert.ToString(ProcessDiagramContext.ProcessDefinition));
                exception.LogException("deserializing [{0}] on [{1}]",NodeName,context);
                throw;
            }
        }

        public override XElement Serialize(IProcessNode node)
        {
            try
            {
                var scheduleEventNode = (ScheduleEventNode)node;
                var serializedElement = new XElement(NodeName);
                SerializeVariables(serializedElement, scheduleEventNode);
               
                SerializeScheduleEventNode(scheduleEventNode, serializedElement);

                return serializedElement;
            }
            catch (Exception exception)
            {
                var context = ExceptionLogger.Try(() => Convert.ToString(node.DiagramContext.ProcessDefinition));
                var progression = ExceptionLogger.Try(() => Convert.ToString(node));
                exception.LogException("serializing [{0}] on [{1}]", progression, context);
                throw;
            }
        }

        private void SerializeVariables(XElement serializedElement, ScheduleEventNode scheduleEventNode)
        {
            // SetAttributeValue with a null value writes no attribute, which is how a missing date
            // or process property is left out.
            serializedElement.SetAttributeValue("EffectiveDate",
                scheduleEventNode.EffectiveDate.IfNotNull(Convert.ToString));
            
            // Convert.ToString turns a null source into an empty string, so the attribute is
            // written but empty, and deserialization skips it through the IsNotEmpty check.
            serializedElement.SetAttributeValue("EventSourceVariable",
                Convert.ToString(scheduleEventNode.EventSourceVariable));
            
            // Only the property's Id is stored, so reading it back needs the event source's entity
            // to look it up.
            serializedElement.SetAttributeValue("ProcessProperty", scheduleEventNode.ProcessProperty.IfNotNull(
                process => process.Id));
            
            // Unlike the other attributes, the user variable is written only when it is set.
            if (scheduleEventNode.UserVariable != null)
            {
                serializedElement.SetAttributeValue("UserVariable",
                    Convert.ToString(scheduleEventNode.UserVariable));
            }
        }

        private void InternalDeserializeScheduleEventNode(XElement serializedElement, ScheduleEventNode scheduleEventNode)
        {
            // deserialize the global variables like effective date, event source variable, process and user variable
            var serializedEventSource = serializedElement.OptionalAttribute("EventSourceVariable");
            // Everything about the process depends on the event source. A node saved without one
            // comes back with no process property, and therefore with no input assignments.
            if (serializedEventSource.IsNotEmpty())
            {
                var entityExpression = ProcessDiagramContext.ParseExpression(serializedEventSource);
                scheduleEventNode.EventSourceVariable = entityExpression;
                
                var serializedProcessProperty = serializedElement.OptionalAttribute("ProcessProperty");
                if (serializedProcessProperty != null)
                {
                    var processPropertyId = Identifier.Parse(serializedProcessProperty);
                    
                    // A source whose type is unknown or is not an entity leaves ProcessProperty
                    // unset, and the validator later reports that as a missing process.
                    if (entityExpression.DataType != null)
                    {
                        // check if entity expression is valid
                        if (entityExpression.DataType.IsEntity())
                        {
                            if (entityExpression.DataType.IsEntity())
                            {
                                var entityDefinition = (IEntityDefinition) entityExpression.DataType.ModelDefinition;
                                if (!(entityDefinition is null))
                                {
                                    // The property is resolved by Id. If the entity has no
                                    // property with that Id, FirstOrDefault leaves ProcessProperty
                                    // null and the stored input assignments are ignored.
                                    scheduleEventNode.ProcessProperty = entityDefinition.ProcessProperties
                                        .FirstOrDefault(property => property.Id == processPropertyId);
                                }
                            }
                        }
                    }
                }
            }
            
            var serializedEffectiveDate = serializedElement.OptionalAttribute("EffectiveDate");
            if (serializedEffectiveDate.IsNotEmpty())
            {
                scheduleEventNode.EffectiveDate = ProcessDiagramContext.ParseExpression(serializedEffectiveDate);
            }
            
            var serializedUserVariable = serializedElement.OptionalAttribute("UserVariable");
            if (serializedUserVariable.IsNotEmpty())
            {
                scheduleEventNode.UserVariable = ProcessDiagramContext.ParseExpression(serializedUserVariable);
            }
            // This step must come after the event source block, because that block is the only
            // place where ProcessProperty is set.
            if (scheduleEventNode.ProcessProperty != null)
            {
                scheduleEventNode.InputVariableAssignments =
                    DeserializeInputVariables(serializedElement,scheduleEventNode.ProcessProperty.ProcessDefinition);
            }
        }

        private Dictionary<IVariableDefinition, IExpression> DeserializeInputVariables(XElement serializedElement,
            IProcessDefinition processDefinition)
        {
            // Only the first InputVariables element is read, and Descendants searches the whole
            // subtree, not just direct children.
            var assignedVariables = serializedElement.Descendants("InputVariables").FirstOrDefault();

            // Saved names are matched against this list, and a name with no matching input
            // variable is dropped without an error.
            var processInputVariables = processDefinition.RetrieveInputVariables();

            var inputVariableAssignments = new Dictionary<IVariableDefinition, IExpression>();

            if (assignedVariables != null && processInputVariables!= null)
            {
                foreach (var serializedAssignedVariable in assignedVariables.Descendants("InputVariable"))
                {
                    var variableName = serializedAssignedVariable.OptionalAttribute("Name");
                    if (variableName.IsNotEmpty())
                    {
                        var inputVariableDefinition = processInputVariables.
                            FirstOrDefault(variableDefinition => variableDefinition.MemberName == variableName);

                        var typeDefinition = inputVariableDefinition;
                        if (inputVariableDefinition != null)
                        {
                            // standard value or expression
                            var serializedValue = serializedAssignedVariable.OptionalAttribute("Value");
                            var parsedValue = ProcessDiagramContext.ParseExpression(serializedValue);
                            // The key is the result of Clone on the process's variable definition,
                            // and the value is parsed into an expression in the diagram context.
                            inputVariableAssignments.Add((IVariableDefinition) typeDefinition.Clone(), parsedValue);
                        }
                    }
                }
            }

            return inputVariableAssignments;
        }


        private void SerializeScheduleEventNode(ScheduleEventNode node, XElement serializedElement)
        {
            // No InputVariables element is written for an empty or null map, and that reads back
            // as an empty dictionary when a process property resolves.
            if (node.InputVariableAssignments != null && node.InputVariableAssignments.Any())
            {
                var serializedAssignedVariables = new XElement("InputVariables");
                serializedElement.Add(serializedAssignedVariables);
                foreach (var inputVariable in node.InputVariableAssignments)
                {
                    var serializedAssignedVariable = new XElement("InputVariable");
                    // A null assignment is written as an empty Value string, because
                    // Convert.ToString returns an empty string for null.
                    var serializedValue = Convert.ToString(inputVariable.Value);
                    serializedAssignedVariables.Add(serializedAssignedVariable);
                    // The variable is identified only by its member name, which deserialization
                    // matches back against MemberName.
                    serializedAssignedVariable.SetAttributeValue("Name", inputVariable.Key.MemberName);
                    serializedAssignedVariable.SetAttributeValue("Value", serializedValue);
                }
            }
        }
    }
}
