/*
 * Converts a UiActionNode to and from an XML element, storing scalar settings as attributes and
 * lists as child elements. Deserialize asks the node factory for a new node and copies each
 * present, non-empty attribute onto it, parsing expression text through the diagram context and
 * ids with Identifier.Parse. It then fills static and dynamic UI parameters through two helpers.
 * Behavior settings resolve as a chain: the view definition id is looked up as a model, the
 * model's process property is found by id, and only then are behavior parameters read against that
 * property's process definition inputs. Serialize writes the same names in reverse, leaving out
 * unset values so that Deserialize skips them. Both directions log any failure together with the
 * process definition text and rethrow it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using MiriRa.TypeDefinition;
using MiriRa.View;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.Common;
using MiriRa.BoundedContext;

namespace MiriRa.Process
{
    [UsedImplicitly]
    public class UiActionNodeXmlSerializer : ProcessNodeXmlSerializerBase
    {
        /// <summary>
        /// Serialize uses this as the root element name, and the deserialization log message
        /// includes it.
        /// </summary>
        public override XName NodeName { get; } = "UiActionNode";

        /// <summary>
        /// Both dependencies go to the base class, which exposes them as ProcessDiagramContext and
        /// ProcessNodeFactory for every method here.
        /// </summary>
        public UiActionNodeXmlSerializer(IProcessDiagramContext processDiagramContext, IProcessNodeFactory nodeFactory) : base(processDiagramContext, nodeFactory)
        {
        }

        /// <summary>
        /// Attributes that are missing or empty are skipped, so the node keeps the value the
        /// factory gave it. Several XML names differ from the property names, for example
        /// StaticViewElementId fills SelectedStaticViewElementId and BehaviorEvent fills
        /// BehaviorProcessEvent. Serialize must write exactly these names for a node to survive a
        /// round trip.
        /// </summary>
        public override IProcessNode Deserialize(XElement serializedElement, IOperatingContext operatingContext)
        {
            try
            {
                // The node comes from the factory, which is handed the current diagram context,
                // rather than from a constructor call.
                var uiActionNode = ProcessNodeFactory.CreateNode<UiActionNode>(ProcessDiagramContext);

                // Unlike the attributes further down, Instruction, PrePostProcessorTag and Context
                // are assigned even when absent. Whatever OptionalAttribute returns for a missing
                // attribute overwrites the factory's value.
                uiActionNode.Instruction = serializedElement.OptionalAttribute("Instruction");

                uiActionNode.PrePostProcessorTag = serializedElement.OptionalAttribute("PrePostProcessorTag");

                uiActionNode.Context = serializedElement.OptionalAttribute("Context");

                var parentContextViewDefinitionIdText = serializedElement.OptionalAttribute("ParentContextViewDefinitionId");
                // Any exception from Identifier.Parse or ParseExpression in the blocks below fails
                // the whole node through the catch at the end of this method.
                if (parentContextViewDefinitionIdText.IsNotEmpty())
                {
                    uiActionNode.ParentContextViewDefinitionId = Identifier.Parse(parentContextViewDefinitionIdText);
                }

                var viewElementExpressionText = serializedElement.OptionalAttribute("ViewElementExpression");
                if (viewElementExpressionText.IsNotEmpty())
                {
                    // The view element, view elements, dynamic UI parameters, value and id suffix
                    // expressions all go through ProcessDiagramContext.ParseExpression. Serialize
                    // stores their Convert.ToString text, so an expression's string form must
                    // parse back to an equivalent expression.
                    uiActionNode.ViewElementExpression = ProcessDiagramContext.ParseExpression(viewElementExpressionText);
                }

                var viewElementsExpressionText = serializedElement.OptionalAttribute("ViewElementsExpression");
                if (viewElementsExpressionText.IsNotEmpty())
                {
                    uiActionNode.ViewElementsExpression = ProcessDiagramContext.ParseExpression(viewElementsExpressionText);
                }

                var dynamicUiParametersExpressionText = serializedElement.OptionalAttribute("DynamicUiParametersExpression");
                if (dynamicUiParametersExpressionText.IsNotEmpty())
                {
                    uiActionNode.DynamicUiParametersExpression = ProcessDiagramContext.ParseExpression(dynamicUiParametersExpressionText);
                }

                var valueExpressionText = serializedElement.OptionalAttribute("ValueExpression");
                if (valueExpressionText.IsNotEmpty())
                {
                    uiActionNode.ValueExpression = ProcessDiagramContext.ParseExpression(valueExpressionText);
                }

                var selectedViewElementIdSuffixExpressionText = serializedElement.OptionalAttribute("SelectedViewElementIdSuffixExpression");
                if (selectedViewElementIdSuffixExpressionText.IsNotEmpty())
                {
                    uiActionNode.SelectedViewElementIdSuffixExpression = ProcessDiagramContext.ParseExpression(selectedViewElementIdSuffixExpressionText);
                }

                var selectedStaticViewElementIdText = serializedElement.OptionalAttribute("StaticViewElementId");
                if (selectedStaticViewElementIdText.IsNotEmpty())
                {
                    uiActionNode.SelectedStaticViewElementId = Identifier.Parse(selectedStaticViewElementIdText);
                }

                var selectedStaticViewElementDiagramNodeIdText = serializedElement.OptionalAttribute("StaticViewElementDiagramNodeId");
                if (selectedStaticViewElementDiagramNodeIdText.IsNotEmpty())
                {
                    uiActionNode.SelectedStaticViewElementDiagramNodeId = Identifier.Parse(selectedStaticViewElementDiagramNodeIdText);
                }

                // This is the only flag read with a default: a missing IsDynamicViewElement reads
                // as false, while Serialize always writes it.
                uiActionNode.IsDynamicViewElement = serializedElement.OptionalAttribute("IsDynamicViewElement", false);

                var selectedDynamicViewElementIdText = serializedElement.OptionalAttribute("DynamicViewElementId");
                if (selectedDynamicViewElementIdText.IsNotEmpty())
                {
                    uiActionNode.SelectedDynamicViewElementId = Identifier.Parse(selectedDynamicViewElementIdText);
                }

                var selectedDynamicElementIdText = serializedElement.OptionalAttribute("DynamicElementId");
                if (selectedDynamicElementIdText.IsNotEmpty())
                {
                    uiActionNode.SelectedDynamicElementId = Identifier.Parse(selectedDynamicElementIdText);
                }

                var textSelectedDynamicViewElementName = serializedElement.OptionalAttribute("DynamicViewElementName");
                if (textSelectedDynamicViewElementName.IsNotEmpty())
                {
                    // The dynamic view element name is kept as plain text, not parsed.
                    uiActionNode.SelectedDynamicViewElementName = textSelectedDynamicViewElementName;
                }

                // When the ElementNameListIds child exists, the list is replaced with one id per
                // ElementNameListId child, in document order. Each child needs an Id attribute,
                // and an entry without one fails the node. If the container is absent, the node's
                // list stays as the factory created it.
                var selectedElementNameListsIdsElement = serializedElement.Element("ElementNameListIds");
                if (selectedElementNameListsIdsElement != null)
                {
                    uiActionNode.ElementNameListIds = selectedElementNameListsIdsElement.Elements("ElementNameListId").Select(element => Identifier.Parse(element.RequiredAttribute("Id"))).ToList();
                }

                var fileExpressionText = serializedElement.OptionalAttribute("FileExpression");
                if (fileExpressionText.IsNotEmpty())
                {
                    // File and Files expressions bypass ParseExpression. They call the shared
                    // ExpressionParser directly with the diagram context's variable definitions
                    // and operating context.
                    uiActionNode.FileExpression = ExpressionParser.Current.Parse(fileExpressionText, ProcessDiagramContext.VariableDefinitions, ProcessDiagramContext.OperatingContext);
                }

                var filesExpressionText = serializedElement.OptionalAttribute("FilesExpression");
                if (filesExpressionText.IsNotEmpty())
                {
                    uiActionNode.FilesExpression = ExpressionParser.Current.Parse(filesExpressionText, ProcessDiagramContext.VariableDefinitions, ProcessDiagramContext.OperatingContext);
                }

                //behavior action
                var behaviorProcessEvent = serializedElement.OptionalAttribute("BehaviorEvent");
                if (behaviorProcessEvent.IsNotEmpty())
                {
                    uiActionNode.BehaviorProcessEvent = behaviorProcessEvent;
                }

                var behaviorViewDefinitionIdText = serializedElement.OptionalAttribute("BehaviorViewDefinition");
                // Behavior settings load only when the id resolves to a model that is an
                // IViewElementContainerDefinition. If the lookup finds nothing, or finds another
                // kind of model, the container, process property and parameters all stay unset
                // even when the XML carries them.
                if (behaviorViewDefinitionIdText.IsNotEmpty() && ModelDefinitionServicesUtil.FindModelById(Identifier.Parse(behaviorViewDefinitionIdText)) is IViewElementContainerDefinition viewElementContainerDefinition)
                {
                    uiActionNode.BehaviorViewElementContainer = viewElementContainerDefinition;

                    var behaviorProcessPropertyIdText = serializedElement.OptionalAttribute("BehaviorProcessProperty");

                    if (behaviorProcessPropertyIdText != null)
                    {
                        var behaviorProcessPropertyId = Identifier.Parse(behaviorProcessPropertyIdText);

                        // The property is matched by id among the container's ProcessProperties.
                        // An id with no match leaves BehaviorProcessProperty null and skips the
                        // parameters.
                        uiActionNode.BehaviorProcessProperty = viewElementContainerDefinition.ProcessProperties.FirstOrDefault(property => property.Id == behaviorProcessPropertyId);
                        if (uiActionNode.BehaviorProcessProperty != null)
                        {
                            // Parameters need the property's process definition, because only
                            // names that are input variables of that definition are kept.
                            uiActionNode.BehaviorParameters = GetBehaviorParameters(serializedElement, uiActionNode.BehaviorProcessProperty.ProcessDefinition);
                        }
                    }
                }

                // UI parameters are read last, after all attributes. Each helper replaces its
                // collection only when its child element exists.
                BuildStaticUiParameters(serializedElement, uiActionNode);
                BuildDynamicUiParameters(serializedElement, uiActionNode);
                return uiActionNode;
            }
            catch (Exception exception)
            {
                // Describing the process definition is wrapped in ExceptionLogger.Try, and the
                // original exception is logged and then rethrown with throw;, which keeps its
                // stack trace.
                var processDefinitionText = Renravel.Common.ExceptionLogger.Try(() => Convert.ToString(ProcessDiagramContext.ProcessDefinition));

                ExceptionLogger.LogException(exception, "deserializing [{0}] on [{1}]", NodeName, processDefinitionText);
                throw;
            }
        }

        /// <summary>
        /// XElement.SetAttributeValue with a null value writes no attribute. As a result, null
        /// properties and null expressions (mapped through IfNotNull) leave no trace, matching the
        /// empty checks in Deserialize.
        /// </summary>
        public override XElement Serialize(IProcessNode processNode)
        {
            try
            {
                // A node that is not a UiActionNode throws InvalidCastException here, which is
                // logged and rethrown like any other failure.
                var uiActionNode = (UiActionNode)processNode;
                var element = new XElement(NodeName);

                element.SetAttributeValue("Instruction", uiActionNode.Instruction);
                element.SetAttributeValue("PrePostProcessorTag", uiActionNode.PrePostProcessorTag);
                element.SetAttributeValue("Context", uiActionNode.Context);
                // The identifier object is passed as is and turned into text by SetAttributeValue;
                // Deserialize reads it back with Identifier.Parse.
                element.SetAttributeValue("ParentContextViewDefinitionId", uiActionNode.ParentContextViewDefinitionId);
                element.SetAttributeValue("ViewElementExpression", uiActionNode.ViewElementExpression.IfNotNull(Convert.ToString));
                element.SetAttributeValue("ViewElementsExpression", uiActionNode.ViewElementsExpression.IfNotNull(Convert.ToString));
                element.SetAttributeValue("ValueExpression", uiActionNode.ValueExpression.IfNotNull(Convert.ToString));
                element.SetAttributeValue("SelectedViewElementIdSuffixExpression", uiActionNode.SelectedViewElementIdSuffixExpression.IfNotNull(Convert.ToString));
                element.SetAttributeValue("DynamicUiParametersExpression", uiActionNode.DynamicUiParametersExpression.IfNotNull(Convert.ToString));
                element.SetAttributeValue("FileExpression", uiActionNode.FileExpression.IfNotNull(Convert.ToString));
                element.SetAttributeValue("FilesExpression", uiActionNode.FilesExpression.IfNotNull(Convert.ToString));

                element.SetAttributeValue("BehaviorEvent", uiActionNode.BehaviorProcessEvent.IfNotNull(Convert.ToString));

                if (uiActionNode.BehaviorViewElementContainer != null)
                {
                    // The container is written from Id.Value, while the process property below is
                    // written from its Id object; Deserialize parses both with Identifier.Parse.
                    // The property and its parameters are written only inside this branch,
                    // mirroring the lookup chain on read.
                    element.SetAttributeValue("BehaviorViewDefinition", uiActionNode.BehaviorViewElementContainer.Id.Value);

                    if (uiActionNode.BehaviorProcessProperty != null)
                    {
                        element.SetAttributeValue("BehaviorProcessProperty", uiActionNode.BehaviorProcessProperty.Id);

                        // The BehaviorParameters element is added whenever the list is non-empty,
                        // even if every parameter has a null Value; in that case it has no
                        // children. Parameters with a null Value are dropped. For example, A with
                        // a value and B with null produce one BehaviorParameter named A, so B is
                        // missing after a round trip.
                        if (uiActionNode.BehaviorParameters.IsNotEmpty())
                        {
                            var behaviorParameters = new XElement("BehaviorParameters");
                            if (uiActionNode.BehaviorParameters != null)
                            {
                                foreach (var parameter in uiActionNode.BehaviorParameters)
                                {
                                    if (parameter.Value != null)
                                    {
                                        var behaviorAttribEle = new XElement("BehaviorParameter");
                                        behaviorAttribEle.SetAttributeValue("Name", parameter.Name);
                                        behaviorAttribEle.SetAttributeValue("Value", Convert.ToString(parameter.Value));
                                        behaviorParameters.Add(behaviorAttribEle);
                                    }
                                }
                            }

                            element.Add(behaviorParameters);
                        }
                    }
                }

                // Each id below is written only when set, matching the empty checks on read.
                if (uiActionNode.SelectedStaticViewElementId != null) //viewElementId of static
                {
                    element.SetAttributeValue("StaticViewElementId", Convert.ToString(uiActionNode.SelectedStaticViewElementId));
                }

                if (uiActionNode.SelectedStaticViewElementDiagramNodeId != null) //diagramNodeId of static
                {
                    element.SetAttributeValue("StaticViewElementDiagramNodeId", Convert.ToString(uiActionNode.SelectedStaticViewElementDiagramNodeId));
                }

                //common
                element.SetAttributeValue("IsDynamicViewElement", uiActionNode.IsDynamicViewElement);

                //dynamicAction
                if (uiActionNode.SelectedDynamicViewElementId != null) //viewElementId of dynamic
                {
                    element.SetAttributeValue("DynamicViewElementId", Convert.ToString(uiActionNode.SelectedDynamicViewElementId));
                }

                if (uiActionNode.SelectedDynamicElementId != null) //elementId
                {
                    element.SetAttributeValue("DynamicElementId", Convert.ToString(uiActionNode.SelectedDynamicElementId));
                }

                // An empty name is treated like null and not written.
                if (!uiActionNode.SelectedDynamicViewElementName.IsNullOrEmpty())
                {
                    element.SetAttributeValue("DynamicViewElementName", uiActionNode.SelectedDynamicViewElementName);
                }

                // An empty list writes no container, so on read the node's list stays as the
                // factory created it rather than becoming an empty list.
                if (uiActionNode.ElementNameListIds != null && uiActionNode.ElementNameListIds.Count > 0)
                {
                    var elementListIds = new XElement("ElementNameListIds");
                    foreach (var elementListId in uiActionNode.ElementNameListIds)
                    {
                        elementListIds.Add(new XElement("ElementNameListId", new XAttribute("Id", elementListId)));
                    }
                    element.Add(elementListIds);
                }

                // StaticUiParameters is a dictionary keyed by field name. Only its values are
                // written, and on read each value's FieldName becomes the key again.
                if (uiActionNode.StaticUiParameters.IsNotEmpty())
                {
                    var staticUiParametersElements = new XElement("StaticUiParameters");

                    foreach (var uiParameter in uiActionNode.StaticUiParameters)
                    {
                        var staticUiParameterElement = new XElement("StaticUiParameter");

                        staticUiParameterElement.SetAttributeValue("FieldName", uiParameter.Value.FieldName);
                        staticUiParameterElement.SetAttributeValue("EditorType", uiParameter.Value.EditorType);
                        // EditorType picks one extra attribute: IconChooser writes
                        // AdditionalValueText, ViewChooser writes ViewId, ResourceChooser writes
                        // SelectedResource and SelectBox writes Text. Any other editor type writes
                        // none. BuildStaticUiParameters repeats the same branches, so a new editor
                        // type has to be added in both places.
                        if (uiParameter.Value.EditorType.Equals(UiActionNodeStaticUiParameterFieldNameExpressionType.IconChooser.ToString()))
                        {
                            staticUiParameterElement.SetAttributeValue("AdditionalValueText", uiParameter.Value.AdditionalValueText);
                        }
                        else if (uiParameter.Value.EditorType.Equals(UiActionNodeStaticUiParameterFieldNameExpressionType.ViewChooser.ToString()))
                        {
                            staticUiParameterElement.SetAttributeValue("ViewId", Convert.ToString(uiParameter.Value.ViewId));
                        }
                        else if (uiParameter.Value.EditorType.Equals(UiActionNodeStaticUiParameterFieldNameExpressionType.ResourceChooser.ToString()))
                        {
                            staticUiParameterElement.SetAttributeValue("SelectedResource", Convert.ToString(uiParameter.Value.SelectedResource));
                        }
                        else if (uiParameter.Value.EditorType.Equals(UiActionNodeStaticUiParameterFieldNameExpressionType.SelectBox.ToString()))
                        {
                            staticUiParameterElement.SetAttributeValue("Text", uiParameter.Value.Text);
                        }

                        // ValueExpressionText and ValueExpression are written for every editor
                        // type. The first is plain text; the second is the expression's string
                        // form.
                        staticUiParameterElement.SetAttributeValue("ValueExpressionText", uiParameter.Value.ValueExpressionText);
                        staticUiParameterElement.SetAttributeValue("ValueExpression", uiParameter.Value.ValueExpression.IfNotNull(Convert.ToString));

                        staticUiParametersElements.Add(staticUiParameterElement);
                    }
                    element.Add(staticUiParametersElements);
                }

                // An entry whose value expression is unset is written without Value.
                if (uiActionNode.DynamicUiParametersBuilderCollection.IsNotEmpty())
                {
                    // Entries are written in collection order, one DynamicUiParameter each, and
                    // TargetId is always set.
                    var dynamicUiElements = new XElement("DynamicUiParameters");

                    foreach (var dynamicParameter in uiActionNode.DynamicUiParametersBuilderCollection)
                    {
                        var dynamicUiParameterElement = new XElement("DynamicUiParameter");

                        dynamicUiParameterElement.SetAttributeValue("TargetId", dynamicParameter.TargetElementId);
                        dynamicUiParameterElement.SetAttributeValue("Value", dynamicParameter.ValueExpression.IfNotNull(Convert.ToString));

                        dynamicUiElements.Add(dynamicUiParameterElement);
                    }
                    element.Add(dynamicUiElements);
                }
                return element;
            }
            catch (Exception exception)
            {
                // Describing both the node and its process definition is guarded by
                // ExceptionLogger.Try. Here the node's own text, not NodeName, names what failed.
                var processDefinitionText = Renravel.Common.ExceptionLogger.Try(() => Convert.ToString(processNode.DiagramContext.ProcessDefinition));
                var processNodeText = Renravel.Common.ExceptionLogger.Try(() => Convert.ToString(processNode));
                ExceptionLogger.LogException(exception, "serializing [{0}] on [{1}]", processNodeText, processDefinitionText);
                throw;
            }
        }

        /// <summary>
        /// When a StaticUiParameters child exists, StaticUiParameters is replaced by a new
        /// dictionary, discarding earlier entries. FieldName and EditorType are required;
        /// ValueExpressionText stays text, and ValueExpression is parsed only when non-empty.
        /// Dictionary.Add throws on a repeated FieldName, so two entries for the same field fail
        /// the whole node.
        /// </summary>
        private void BuildStaticUiParameters(XElement element, UiActionNode uiActionNode)
        {
            var staticUiParametersElements = element.Element("StaticUiParameters");
            if (staticUiParametersElements != null)
            {
                uiActionNode.StaticUiParameters = new Dictionary<string, UiActionNodeStaticUiParameterFieldNameExpression>();
                foreach (var staticUiParameterElement in staticUiParametersElements.Elements("StaticUiParameter"))
                {
                    var fieldName = staticUiParameterElement.RequiredAttribute("FieldName");
                    var editorType = staticUiParameterElement.RequiredAttribute("EditorType");
                    var text = staticUiParameterElement.OptionalAttribute("ValueExpressionText");
                    var expressionText = staticUiParameterElement.OptionalAttribute("ValueExpression");

                    IExpression valueExpression = null;
                    if (expressionText.IsNotEmpty())
                    {
                        valueExpression = ProcessDiagramContext.ParseExpression(expressionText);
                    }

                    var staticUiParameterFieldNameExpression = new UiActionNodeStaticUiParameterFieldNameExpression(fieldName, editorType, text, valueExpression);

                    // An empty EditorType skips all extra attributes. Otherwise string.Equals
                    // compares it ordinally and case-sensitively with the enum member names.
                    if (editorType.IsNotEmpty())
                    {
                        if (editorType.Equals(UiActionNodeStaticUiParameterFieldNameExpressionType.IconChooser.ToString()))
                        {
                            staticUiParameterFieldNameExpression.AdditionalValueText = staticUiParameterElement.OptionalAttribute("AdditionalValueText");
                        }
                        else if (editorType.Equals(UiActionNodeStaticUiParameterFieldNameExpressionType.ViewChooser.ToString()))
                        {
                            // ViewId and SelectedResource are parsed only when present; an absent
                            // one leaves the property as the constructor set it.
                            var viewIdText = staticUiParameterElement.OptionalAttribute("ViewId");
                            if (viewIdText.IsNotEmpty())
                            {
                                staticUiParameterFieldNameExpression.ViewId = Identifier.Parse(viewIdText);
                            }
                        }
                        else if (editorType.Equals(UiActionNodeStaticUiParameterFieldNameExpressionType.ResourceChooser.ToString()))
                        {
                            var selectedResourceIdText = staticUiParameterElement.OptionalAttribute("SelectedResource");
                            if (selectedResourceIdText.IsNotEmpty())
                            {
                                staticUiParameterFieldNameExpression.SelectedResource = Identifier.Parse(selectedResourceIdText);
                            }
                        }
                        else if (editorType.Equals(UiActionNodeStaticUiParameterFieldNameExpressionType.SelectBox.ToString()))
                        {
                            staticUiParameterFieldNameExpression.Text = staticUiParameterElement.OptionalAttribute("Text");
                        }
                    }

                    uiActionNode.StaticUiParameters.Add(fieldName, staticUiParameterFieldNameExpression);
                }
            }
        }

        private void BuildDynamicUiParameters(XElement element, UiActionNode uiActionNode)
        {
            // With no DynamicUiParameters child, the existing collection is left untouched.
            // Otherwise it is replaced by a list built in one pass, keeping document order.
            var dynamicUiParametersElements = element.Element("DynamicUiParameters");
            if (dynamicUiParametersElements != null)
            {
                // TargetId is required on every entry; a missing or empty Value leaves the value
                // expression unset. An entry without TargetId fails the node, which is then logged
                // and rethrown by Deserialize.
                uiActionNode.DynamicUiParametersBuilderCollection = dynamicUiParametersElements.Elements("DynamicUiParameter").Select(dynamicUiParameterElement => new UiActionNodeElementExpression
                {
                    TargetElementId = Identifier.Parse(dynamicUiParameterElement.RequiredAttribute("TargetId")),
                    ValueExpression = dynamicUiParameterElement.OptionalAttribute("Value").IsNotEmpty() ? ProcessDiagramContext.ParseExpression(dynamicUiParameterElement.OptionalAttribute("Value")) : null
                }).ToList();
            }
        }

        /// <summary>
        /// Returns an empty list, never null, when there is no BehaviorParameters element or the
        /// definition reports no input variables. Descendants searches the node element's whole
        /// subtree and takes the first BehaviorParameters found, then every BehaviorParameter
        /// beneath it.
        /// </summary>
        private List<ParameterAssignmentItem> GetBehaviorParameters(XElement element, IProcessDefinition processDefinition)
        {
            var parameterEleemnts = element.Descendants("BehaviorParameters").FirstOrDefault();
            var parameters = processDefinition.RetrieveInputVariables();
            var parameterAssignmentItems = new List<ParameterAssignmentItem>();
            if (parameterEleemnts != null && parameters != null)
            {
                foreach (var behaviorParameterElement in parameterEleemnts.Descendants("BehaviorParameter"))
                {
                    var name = behaviorParameterElement.OptionalAttribute("Name");
                    // A parameter is kept only if its name exactly matches the MemberName of an
                    // input variable; unknown names are dropped without notice. For example, with
                    // inputs Customer and Amount, entries named Customer and Total yield a single
                    // item for Customer.
                    if (name.IsNotEmpty() && parameters.FirstOrDefault(variableDefinition => variableDefinition.MemberName == name) != null)
                    {
                        var valueText = behaviorParameterElement.OptionalAttribute("Value");

                        var valueExpression = ProcessDiagramContext.ParseExpression(valueText);
                        // Each kept item pairs the process definition and the name with the parsed
                        // value expression, in document order.
                        var parameterAssignmentItem = new ParameterAssignmentItem(processDefinition, name, valueExpression);
                        parameterAssignmentItems.Add(parameterAssignmentItem);
                    }
                }
            }
            return parameterAssignmentItems;
        }
    }
}
