/*
 * Converts a RunEventNode to and from one RunEventNode XML element whose attributes depend on the
 * node's RunEventType. Both directions first handle the attributes every type shares
 * (RunEventType, UserVariable, VariableId). They then branch into an Entity, View or All helper.
 * Entity and View also write and read a nested InputVariables list, whose names are matched
 * against the input variables of the resolved process property's process definition. Order matters
 * when reading: the event type must be set before branching, and a process property must be
 * resolved before its input variables can be matched. Failures in either direction are logged with
 * the current process definition and rethrown.
 */
using MiriRa.TypeDefinition;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using MiriRa.BoundedContext;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.View;
using Renravel.Common;
using Renravel.Common.Identifiers;

namespace MiriRa.Process
{
    /// <summary>
    /// Serializer for an event node.
    /// </summary>
    public class RunEventNodeXmlSerializer : ProcessNodeXmlSerializerBase
    {
        /// <summary>
        /// Gets the name of the node.
        /// </summary>
        /// <value>
        /// The name of the node.
        /// </value>
        public override XName NodeName
        {
            get { return "RunEventNode"; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RunEventNodeXmlSerializer"/> class.
        /// </summary>
        /// <param name="processDiagramContext">The process diagram context.</param>
        /// <param name="processNodeFactory">The process node factory.</param>
        public RunEventNodeXmlSerializer(IProcessDiagramContext processDiagramContext, IProcessNodeFactory processNodeFactory)
            : base(processDiagramContext, processNodeFactory){}

        /// <summary>
        /// Deserializes the specified serialized stream into a process node.
        /// </summary>
        /// <param name="serializedElement">The serialized element.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns></returns>
        public override IProcessNode Deserialize(XElement serializedElement, IOperatingContext operatingContext)
        {
            try
            {
                // The node is created for the same ProcessDiagramContext whose ParseExpression
                // turns every expression attribute below into an IExpression.
                RunEventNode n = ProcessNodeFactory.CreateNode<RunEventNode>(ProcessDiagramContext);
               
                // Sets RunEventType and UserVariable first, because the switch below branches on
                // RunEventType.
                DeserializeRunEventNodeType(serializedElement, n);

                // There is no default case, so a RunEventType other than Entity, View or All
                // leaves the node with only its type and user variable, and its VariableId is not
                // read back.
                switch (n.RunEventType)
                {
                    case RunEventType.Entity:
                        DeserializeRunEventTypeEntity(serializedElement, n);

                        break;
                    case RunEventType.View:
                        DeserializeRunEventTypeView(serializedElement, n);
                             
                        break;
                    case RunEventType.All:
                        DeserializeRunEventTypeAll(serializedElement, n);
                        

                        break;
                }
                
               

                return n;
            }
            catch (Exception ex)
            {
                // The definition is turned into text for the log through ExceptionLogger.Try, and
                // the bare throw rethrows the original exception with its stack trace intact.
                string currentDefinition = ExceptionLogger.Try(() => Convert.ToString(ProcessDiagramContext.ProcessDefinition));
                ExceptionLogger.LogException(ex, "deserializing [{0}] on [{1}]", NodeName, currentDefinition);
                throw;
            }
        }

        /// <summary>
        /// Serializes the specified process node into a stream.
        /// </summary>
        /// <param name="node">The process node.</param>
        /// <returns></returns>
        public override XElement Serialize(IProcessNode node)
        {
            try
            {
                // This is a hard cast, so any other IProcessNode type throws InvalidCastException,
                // which is logged and rethrown below.
                RunEventNode n = (RunEventNode)node;

                var serializedNode = new XElement(NodeName);
                // Shared attributes go first, and the switch mirrors Deserialize. Other
                // RunEventType values get only these shared attributes.
                SerializeRunEventNodeType(serializedNode, n);

                switch (n.RunEventType)
                {
                    case RunEventType.Entity:
                        SerializeRunEventTypeEntity(serializedNode, n);

                        break;
                    case RunEventType.View:
                        SerializeRunEventTypeView(serializedNode, n);

                        break;
                    case RunEventType.All:
                        SerializeRunEventTypeAll(serializedNode, n);

                        break;
                }

                return serializedNode;
            }
            catch (Exception ex)
            {
                string currentDefinition = ExceptionLogger.Try(() => Convert.ToString(node.DiagramContext.ProcessDefinition));
                // The log names the node by its own string form here, where Deserialize uses
                // NodeName.
                string serializedNode = ExceptionLogger.Try(() => Convert.ToString(node));
                ExceptionLogger.LogException(ex, "serializing [{0}] on [{1}]", serializedNode, currentDefinition);
                throw;
            }
        }

        /// <summary>
        /// RunEventType is written as the enum member name, because SetAttributeValue falls back to
        /// ToString for enums; for example, RunEventType.View becomes RunEventType="View", which
        /// ToEnum parses back. Null user or target variables are skipped, so no empty attribute is
        /// written.
        /// </summary>
        private void SerializeRunEventNodeType(XElement element, RunEventNode n)
        {
            //Serialize element type
            element.SetAttributeValue("RunEventType", n.RunEventType);

            //Serialize user variable
            if (n.UserVariable != null)
            {
                element.SetAttributeValue("UserVariable", Convert.ToString(n.UserVariable));
            }

            //Serialize event variable
            if (n.TargetVariable != null)
            {
                // TargetVariable becomes text through its ToString, and each type branch of
                // deserialization reads it back with RegisterTargetVariableFromName.
                element.SetAttributeValue("VariableId", n.TargetVariable);
            }

        }

        /// <summary>
        /// The Entity form writes EventSourceVariable, the process property's Id, EffectiveDate and
        /// InputVariables. When a selector gives null, SetAttributeValue writes no attribute.
        /// </summary>
        private void SerializeRunEventTypeEntity(XElement element, RunEventNode n)
        {
            //Serialize Event Source Variable
            if (n.EventSourceVariable != null)
            {
                element.SetAttributeValue("EventSourceVariable", Convert.ToString(n.EventSourceVariable));
            }
           //Serialize Process Property
            element.SetAttributeValue("ProcessProperty", n.ProcessProperty.IfNotNull(process => process.Id));

            //Serialize Effective Date
            element.SetAttributeValue("EffectiveDate", n.EffectiveDate.IfNotNull(Convert.ToString));

            // Input variables go into a child element rather than attributes, and the reader finds
            // that element with Descendants.
            SerializeInputVariables(n, element);
           
        }

        /// <summary>
        /// The View form writes the view definition's Id, the process property Id and the input
        /// variables, but no EventSourceVariable or EffectiveDate.
        /// </summary>
        private void SerializeRunEventTypeView(XElement element, RunEventNode n)
        {
            //Serialize View Definition
            if (n.ViewDefinition!=null)
            {
                element.SetAttributeValue("ViewDefinition", n.ViewDefinition.Id);
            }

            // Serialize Process Property
            element.SetAttributeValue("ProcessProperty", n.ProcessProperty.IfNotNull(property => property.Id));
            SerializeInputVariables(n, element);
        }

        /// <summary>
        /// The All form writes only EventSourceVariable, with no process property or input
        /// variables, matching DeserializeRunEventTypeAll.
        /// </summary>
        private void SerializeRunEventTypeAll(XElement element, RunEventNode n)
        {
            //Serialize Event Source Variable
            if (n.EventSourceVariable != null)
            {
                element.SetAttributeValue("EventSourceVariable", Convert.ToString(n.EventSourceVariable));
            }
        }
        //At this point n.RunEventType is Entity
        private void DeserializeRunEventTypeEntity(XElement element, RunEventNode n)
        {
            //Deserialize EffectiveDate
            string effectiveDate = element.OptionalAttribute("EffectiveDate");
            if (effectiveDate.IsNotEmpty())
            {
                n.EffectiveDate = ProcessDiagramContext.ParseExpression(effectiveDate);
            }

            //Deserialize Event Source Variable and ProcessProperty
            string sourceVariableMemberName = element.OptionalAttribute("EventSourceVariable");

            if (sourceVariableMemberName.IsNotEmpty())
            {
                IExpression sourceExp = ProcessDiagramContext.ParseExpression(sourceVariableMemberName);
                n.EventSourceVariable = sourceExp;
                // ProcessProperty is read only when an event source exists, because the property
                // is looked up on the model behind the source expression's data type.
                string processPropertyId = element.OptionalAttribute("ProcessProperty");

                if (processPropertyId != null)
                {
                    Identifier id = Identifier.Parse(processPropertyId);
                    // If the source is not an entity, its model does not provide properties, or no
                    // property has this Id, then ProcessProperty stays unset and no input
                    // variables are read.
                    if (sourceExp.DataType != null && sourceExp.DataType.IsEntity())
                    {
                        var entity = sourceExp.DataType.ModelDefinition as IPropertiesProviderModelDefinition;
                    if (entity != null)
                        n.ProcessProperty = entity.ProcessProperties.FirstOrDefault(property => property.Id == id);
                    }
                }
            }
            // Input variables need the property's process definition to match names against, so
            // without a resolved property they are dropped.
            if (n.ProcessProperty != null)
            {
                n.InputVariableAssignments = DeserializeInputVariable(element, n.ProcessProperty.ProcessDefinition);
            }

            n.RegisterTargetVariableFromName(element.OptionalAttribute("VariableId"));
        }

        private void DeserializeRunEventTypeAll(XElement element, RunEventNode n)
        {
            //Deserialize Run Event Source Variable
            string sourceVariableMemberName = element.OptionalAttribute("EventSourceVariable");

            if (sourceVariableMemberName.IsNotEmpty())
            {
                n.EventSourceVariable = ProcessDiagramContext.ParseExpression(sourceVariableMemberName);
            }

            // Unlike Entity and View, the All type restores no process property and no input
            // variables.
            n.RegisterTargetVariableFromName(element.OptionalAttribute("VariableId"));
        }

        private void DeserializeRunEventTypeView(XElement element, RunEventNode n)
        {
            //Deserialize View Definition
            string viewDefinition = element.OptionalAttribute("ViewDefinition");
            if (viewDefinition.IsNotEmpty())
            {
               // The view is resolved through ViewDefinitionService.Current, not the diagram
               // context. If the lookup yields null, the process property lookup is skipped.
               IViewDefinition ViewDefinition = ViewDefinitionService.Current.FindById(Identifier.Parse(viewDefinition));
                n.ViewDefinition = ViewDefinition;
                if (ViewDefinition != null)
                {
                    //Deserialize ProcessProperty
                    string processPropertyId = element.OptionalAttribute("ProcessProperty");
                    if (processPropertyId != null)
                    {
                        Identifier id = Identifier.Parse(processPropertyId);
                        // This is a direct cast, so a view definition that does not implement
                        // IPropertiesProviderModelDefinition throws InvalidCastException here.
                        var viewDef = (IPropertiesProviderModelDefinition)ViewDefinition;
                        n.ProcessProperty = viewDef.ProcessProperties.FirstOrDefault(property => property.Id == id);
                        
                    }
                }
            }
            if (n.ProcessProperty != null)
            {
                n.InputVariableAssignments = DeserializeInputVariable(element, n.ProcessProperty.ProcessDefinition);
            }
            
            n.RegisterTargetVariableFromName(element.OptionalAttribute("VariableId"));
        }


        private void DeserializeRunEventNodeType(XElement element, RunEventNode n)
        {
            // RunEventType is mandatory. Its value is the enum member name written by
            // SerializeRunEventNodeType, for example RunEventType="Entity".
            n.RunEventType = element.RequiredAttribute("RunEventType").ToEnum<RunEventType>();

            //Deserialize User Variable
            string sourceVariableMemberName = element.OptionalAttribute("UserVariable");

            if (sourceVariableMemberName.IsNotEmpty())
            {
                n.UserVariable = ProcessDiagramContext.ParseExpression(sourceVariableMemberName);
            }
        }
        /// <summary>
        /// Deserializes the input variable.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="call">The process.</param>
        /// <returns></returns>
        private Dictionary<IVariableDefinition, IExpression> DeserializeInputVariable(XElement element, IProcessDefinition call)
        {
            // Descendants searches the whole subtree, so the first InputVariables element at any
            // depth is used, not only a direct child.
            XElement inputVariablesElement = element.Descendants("InputVariables").FirstOrDefault();
            IEnumerable<IVariableDefinition> inputParameters = call.RetrieveInputVariables();

            var inputVariables = new Dictionary<IVariableDefinition, IExpression>();

            if (inputVariablesElement != null && inputParameters != null)
            {
                // An entry is kept only when its Name matches the MemberName of one of the process
                // definition's input variables, and unnamed or unknown entries are skipped. For
                // example, with inputs A and B, entries Name=A and Name=C yield one assignment,
                // for A.
                foreach (XElement inputVariable in inputVariablesElement.Descendants("InputVariable"))
                {
                    string inputParameterName = inputVariable.OptionalAttribute("Name");

                    if (inputParameterName.IsNotEmpty())
                    {
                        IVariableDefinition inputParameter =
                            inputParameters.FirstOrDefault(variableDefinition => variableDefinition.MemberName == inputParameterName);

                        if (inputParameter != null)
                        {
                            string expressionString = inputVariable.OptionalAttribute("Value");
                            IExpression expression = ProcessDiagramContext.ParseExpression(expressionString);
                            // The key is a clone of the process definition's variable definition
                            // rather than its own instance.
                            inputVariables.Add((IVariableDefinition)inputParameter.Clone(), expression);
                        }
                    }
                }
            }

            return inputVariables;
        }

        private void SerializeInputVariables(RunEventNode o, XElement s)
        {
            // Nothing is written for a null or empty dictionary. On reading, a resolved process
            // property then yields an empty dictionary.
            if (o.InputVariableAssignments != null && o.InputVariableAssignments.Any())
            {
                var input = new XElement("InputVariables");
                s.Add(input);

                foreach (var parameter in o.InputVariableAssignments)
                {
                    var p = new XElement("InputVariable");
                    // The value is the expression's string form, which DeserializeInputVariable
                    // passes back to ParseExpression.
                    string valueExpression = Convert.ToString(parameter.Value);
                    input.Add(p);

                    p.SetAttributeValue("Name", parameter.Key.MemberName);
                    p.SetAttributeValue("Value", valueExpression);
                }
            }
        }
    }
}
