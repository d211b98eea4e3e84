/*
 * Converts page instruction nodes to and from one XML element of a process diagram. Deserialize
 * fills a node created by the node factory: expression attributes are parsed through the diagram
 * context, identifier attributes go through Identifier.Parse, and the Targets and Parameters
 * children and the notification attributes are read last. Serialize writes the same attribute and
 * element names back. An absent or empty attribute leaves its property unassigned, and a null
 * property produces no attribute, because SetAttributeValue with a null value writes none. Both
 * public methods log any exception with context and rethrow it.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.Expression;
using MiriRa.View;

namespace MiriRa.Process
{
    [UsedImplicitly]
    public  class PageInstructionNodeXmlSerializer:ProcessNodeXmlSerializerBase
    {
        /// <summary>
        /// Name of the element that Serialize creates for every node; it also appears in
        /// Deserialize's error log message.
        /// </summary>
        public override XName NodeName { [MethodImpl(MethodImplOptions.NoInlining)] get; } = "PageInstructionNode";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PageInstructionNodeXmlSerializer(IProcessDiagramContext processDiagramContext, IProcessNodeFactory nodeFactory) : base(processDiagramContext, nodeFactory)
        {
        }

        /// <summary>
        /// Each attribute is read on its own, so attribute order in the XML does not matter. Text
        /// that fails to parse throws, and the exception is logged with the process definition and
        /// rethrown, so no partly filled node is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IProcessNode Deserialize(XElement serializedElement,
            IOperatingContext operatingContext)
        {
            try
            {
                // The node is created with the same diagram context that parses every expression
                // below.
                var node = this.ProcessNodeFactory.CreateNode<PageInstructionNode>(this.ProcessDiagramContext);
                // Action, Instruction, Context and EventName are kept as raw text, with no parsing
                // or check.
                node.Action = serializedElement.OptionalAttribute("Action");
                node.Instruction = serializedElement.OptionalAttribute("Instruction");
                node.Context = serializedElement.OptionalAttribute("Context");
                node.EventName = serializedElement.OptionalAttribute("EventName");
                // Invariant culture makes "0.5" parse as 0.5 on any machine, including one whose
                // culture uses a comma as the decimal separator. A missing attribute leaves
                // Opacity null.
                node.Opacity = serializedElement.OptionalAttribute("Opacity").IfNotNull(value => (double?)double.Parse(value, CultureInfo.InvariantCulture));
                var containerElementIdCandidate = serializedElement.OptionalAttribute("ContainerElementId");
                // The emptiness check keeps an absent or empty id away from Identifier.Parse. The
                // same guard is repeated for each identifier and expression attribute below.
                if (containerElementIdCandidate.IsNotEmpty())
                {
                    node.ContainerElementId = Identifier.Parse(containerElementIdCandidate);
                }
                
               
                var viewDefinitionIdCandidate = serializedElement.OptionalAttribute("ViewDefinitionId");
                if (viewDefinitionIdCandidate.IsNotEmpty())
                {
                    node.ViewDefinitionId = Identifier.Parse(viewDefinitionIdCandidate);
                }
                
                var parentContextViewDefinitionIdCandidate = serializedElement.OptionalAttribute("ParentContextViewDefinitionId");
                if (parentContextViewDefinitionIdCandidate.IsNotEmpty())
                {
                    node.ParentContextViewDefinitionId = Identifier.Parse(parentContextViewDefinitionIdCandidate);
                }
                
                
                // Theme and Locale are stored as parsed expressions. Serialize writes them back as
                // the expressions' text form.
                var themeExpressionCandidate = serializedElement.OptionalAttribute("Theme");
                if (themeExpressionCandidate.IsNotEmpty())
                {
                    node.ThemeExpression = this.ProcessDiagramContext.ParseExpression(themeExpressionCandidate);
                }

                var localeExpressionCandidate = serializedElement.OptionalAttribute("Locale");
                if (localeExpressionCandidate.IsNotEmpty())
                {
                    node.LocaleExpression = this.ProcessDiagramContext.ParseExpression(localeExpressionCandidate);
                }
             

                var viewElementsExpressionCandidate =
                    serializedElement.OptionalAttribute("ViewElementsExpression");
                if (viewElementsExpressionCandidate.IsNotEmpty())
                {
                    node.ViewElementsExpression = this.ProcessDiagramContext.ParseExpression(viewElementsExpressionCandidate);
                }
                
                var uiParametersExpressionCandidate =
                    serializedElement.OptionalAttribute("UiParametersExpression");
                if (uiParametersExpressionCandidate.IsNotEmpty())
                {
                    node.UiParametersExpression= this.ProcessDiagramContext.ParseExpression(uiParametersExpressionCandidate);
                }
                
                var valueExpressionCandidate = serializedElement.OptionalAttribute("ValueExpression");
                if (valueExpressionCandidate.IsNotEmpty())
                {
                    node.ValueExpression = this.ProcessDiagramContext.ParseExpression(valueExpressionCandidate);
                }
                
              

                // These two are copied as raw text without the emptiness check used by the
                // attributes around them.
                node.AdditionalPropertyName =
                    serializedElement.OptionalAttribute("AdditionalPropertyName");
                node.AdditionalPropertyValue =
                    serializedElement.OptionalAttribute("AdditionalPropertyValue");

                var targetElementIdSuffixExpression =
                    serializedElement.OptionalAttribute("TargetElementIdSuffixExpression");
                if (targetElementIdSuffixExpression.IsNotEmpty())
                {
                    node.TargetElementIdSuffixExpression =
                        this.ProcessDiagramContext.ParseExpression(targetElementIdSuffixExpression);
                }

                // Only an id is stored in the XML. The view element itself is resolved here
                // through ViewElementDefinitionService.Current.
                var pageInstructionViewElementId =
                    serializedElement.OptionalAttribute("PageInstructionViewElementId");
                if (pageInstructionViewElementId.IsNotEmpty())
                {
                    node.PageInstructionViewElement = ViewElementDefinitionService.Current.FindById(Identifier.Parse(pageInstructionViewElementId));
                }


                // Each Target child must carry an Id. For example, <Targets><Target
                // Id="a"/><Target Id="b"/></Targets> gives a list of two identifiers in document
                // order.
                var targetsElement = serializedElement.Element("Targets");
                if (targetsElement != null)
                {
                    node.TargetElementIds = targetsElement
                    .Elements("Target").Select(element => Identifier.Parse(element.RequiredAttribute("Id")))
                    .ToList();
                }

                // This single id is separate from the TargetElementIds list, and one element can
                // carry both.
                var targetElementId = serializedElement.OptionalAttribute("TargetElementId");
                if (targetElementId.IsNotEmpty())
                {
                    node.TargetElementId = Identifier.Parse(targetElementId);
                }
                
                var serializedFilesExpression = serializedElement.OptionalAttribute("FilesExpression");
                if (serializedFilesExpression.IsNotEmpty())
                {
                    // Unlike the other expressions, this one is parsed by
                    // ExpressionParser.Current, passing the diagram's variable definitions and
                    // operating context explicitly.
                    node.FilesExpression = ExpressionParser.Current.Parse(serializedFilesExpression,this.ProcessDiagramContext.VariableDefinitions, this.ProcessDiagramContext.OperatingContext);
                }
                
                // These helpers set their own properties, which no earlier step touches.
                DeserializeUiParameters(serializedElement, node);
                DeserializeNotifications(serializedElement, node);

                return node;
            }
            catch (Exception exception)
            {
                // The process definition's text is gathered through ExceptionLogger.Try for the
                // log message. The bare throw then rethrows the original exception with its stack
                // trace.
                var processDefinition = ExceptionLogger.Try(()=>Convert.ToString(this.ProcessDiagramContext.ProcessDefinition));
                ExceptionLogger.LogException(exception, "deserializing [{0}] on [{1}]", NodeName, processDefinition);
                throw;
            }
        }

        /// <summary>
        /// UiParametersCollection is replaced only when a Parameters child exists. An empty
        /// Parameters element gives an empty list. Without the element, the property keeps whatever
        /// the factory gave it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DeserializeUiParameters(XElement element, PageInstructionNode node)
        {
            var parametersElement = element.Element("Parameters");
            if (parametersElement != null)
            {
                node.UiParametersCollection = parametersElement.Elements("Parameter").Select(DeserializeUiParameter).ToList();
            }
        }

        /// <summary>
        /// Message, title and duration are parsed as expressions, while icon id and icon name stay
        /// plain text. Each is set only when its attribute is non-empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DeserializeNotifications(XElement element, PageInstructionNode node)
        {
            var serializedNotificationMessage =
                element.OptionalAttribute("NotificationMessage");
            if (serializedNotificationMessage.IsNotEmpty())
            {
                node.NotificationMessage =
                    this.ProcessDiagramContext.ParseExpression(serializedNotificationMessage);
            }

            var serializedNotificationTitle = element.OptionalAttribute("NotificationTitle");
            if (serializedNotificationTitle.IsNotEmpty())
            {
                node.NotificationTitle =
                    this.ProcessDiagramContext.ParseExpression(serializedNotificationTitle);
            }

            var serializedNotificationIconId = element.OptionalAttribute("NotificationIconId");
            if (serializedNotificationIconId.IsNotEmpty())
            {
                node.NotificationIconId = serializedNotificationIconId;
            }

            var serializedNotificationIconName =
                element.OptionalAttribute("NotificationIconName");
            if (serializedNotificationIconName.IsNotEmpty())
            {
                node.NotificationIconName = serializedNotificationIconName;
            }

            var serializedNotificationDuration =
                element.OptionalAttribute("NotificationDuration");
            if (serializedNotificationDuration.IsNotEmpty())
            {
                node.NotificationDuration =
                    this.ProcessDiagramContext.ParseExpression(serializedNotificationDuration);
            }
        }

        /// <summary>
        /// Writes every scalar property as an attribute of a new element, then adds the
        /// notification attributes and the Targets and Parameters children. processNode must be a
        /// PageInstructionNode, or the cast throws and the exception is logged and rethrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override XElement Serialize(IProcessNode processNode)
        {
            try
            {
                var node = (PageInstructionNode)processNode;
                var serializedElement = new XElement(NodeName);
                serializedElement.SetAttributeValue("Action",node.Action);
                serializedElement.SetAttributeValue("Instruction",node.Instruction);
                serializedElement.SetAttributeValue("Context",node.Context);
                serializedElement.SetAttributeValue("Theme",node.ThemeExpression);
                serializedElement.SetAttributeValue("Locale",node.LocaleExpression);
                // XAttribute formats a double with invariant rules, which matches the invariant
                // parse in Deserialize, so 0.5 is written as "0.5" and read back as 0.5.
                serializedElement.SetAttributeValue("Opacity",node.Opacity);
                serializedElement.SetAttributeValue("EventName",node.EventName);
                serializedElement.SetAttributeValue("ContainerElementId",node.ContainerElementId);
                serializedElement.SetAttributeValue("TargetElementId",node.TargetElementId);
                serializedElement.SetAttributeValue("ViewDefinitionId",node.ViewDefinitionId);
                serializedElement.SetAttributeValue("ParentContextViewDefinitionId",node.ParentContextViewDefinitionId);
                // Expressions are stored as their text form. IfNotNull keeps a null expression
                // null, so no attribute is written for it.
                serializedElement.SetAttributeValue("ViewElementsExpression",node.ViewElementsExpression.IfNotNull(Convert.ToString));
                serializedElement.SetAttributeValue("ValueExpression",node.ValueExpression.IfNotNull(Convert.ToString));
                serializedElement.SetAttributeValue("AdditionalPropertyName",node.AdditionalPropertyName);
                serializedElement.SetAttributeValue("AdditionalPropertyValue",node.AdditionalPropertyValue);
                serializedElement.SetAttributeValue("TargetElementIdSuffixExpression",node.TargetElementIdSuffixExpression.IfNotNull(Convert.ToString));
                serializedElement.SetAttributeValue("UiParametersExpression",node.UiParametersExpression.IfNotNull(Convert.ToString));
                serializedElement.SetAttributeValue("FilesExpression",node.FilesExpression.IfNotNull(Convert.ToString));
                // Only the view element's Id is written. Deserialize looks the element up again by
                // that id.
                if (node.PageInstructionViewElement!=null)
                {
                    serializedElement.SetAttributeValue("PageInstructionViewElementId", Convert.ToString(node.PageInstructionViewElement.Id));
                }

                SerializeNotifications(serializedElement, node);

                // An empty or null list writes no Targets element, so Deserialize will not assign
                // TargetElementIds for it.
                if (node.TargetElementIds!=null && node.TargetElementIds.Count > 0)
                {
                    var targetElement = new XElement("Targets");
                    foreach (var targetId in node.TargetElementIds)
                    {
                        targetElement.Add(new XElement("Target",new XAttribute("Id",targetId)));
                    }
                    serializedElement.Add(targetElement);
                }


                // Each entry becomes a Parameter element with TargetId and Value, the two
                // attributes that DeserializeUiParameter requires when reading it back.
                if (node.UiParametersCollection.IsNotEmpty())
                {
                    var parametersElement = new XElement("Parameters");
                    foreach (var nodeElementExpression in node.UiParametersCollection)
                    {
                        var parameterElement = new XElement("Parameter");
                        parameterElement.SetAttributeValue("TargetId", nodeElementExpression.TargetElementId);
                        parameterElement.SetAttributeValue("Value",
                            nodeElementExpression.ValueExpression.IfNotNull(Convert.ToString));
                        parametersElement.Add(parameterElement);
                    }

                    serializedElement.Add(parametersElement);
                }

                return serializedElement;
            }
            catch (Exception exception)
            {
                // The texts of the process definition and the node are gathered through
                // ExceptionLogger.Try before logging. The bare throw rethrows the original
                // exception unchanged.
                var processDefinition = ExceptionLogger.Try(()=>Convert.ToString(processNode.DiagramContext.ProcessDefinition));
                var currentNode = ExceptionLogger.Try(()=>Convert.ToString(processNode));
                ExceptionLogger.LogException(exception, "serializing [{0}] on [{1}]",currentNode,processDefinition);
                throw;
            }
        }

        /// <summary>
        /// Both attributes are required. TargetId is parsed as an Identifier, and Value as an
        /// expression in the diagram context.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PageInstructionNodeElementExpression DeserializeUiParameter(XElement element)
        {
            return new PageInstructionNodeElementExpression
            {
                TargetElementId = Identifier.Parse(element.RequiredAttribute("TargetId")),
                ValueExpression = this.ProcessDiagramContext.ParseExpression(element.RequiredAttribute("Value"))
            };
        }


        /// <summary>
        /// Writes the five notification attributes that DeserializeNotifications reads. A null
        /// value gives no attribute; otherwise the value is written as its text.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SerializeNotifications(XElement serializedElement, PageInstructionNode node)
        {
            serializedElement.SetAttributeValue("NotificationMessage",
                node.NotificationMessage.IfNotNull(Convert.ToString));
            serializedElement.SetAttributeValue("NotificationTitle",
                node.NotificationTitle.IfNotNull(Convert.ToString));
            serializedElement.SetAttributeValue("NotificationIconId",
                node.NotificationIconId.IfNotNull(Convert.ToString));
            serializedElement.SetAttributeValue("NotificationIconName",
                node.NotificationIconName.IfNotNull(Convert.ToString));
            serializedElement.SetAttributeValue("NotificationDuration",
                node.NotificationDuration.IfNotNull(Convert.ToString));
        }
    }
}
