/*
 * Reads and writes a retrieve-event-parameters node as an XML element. Serialize writes the event
 * variable as expression text, the entity and process property as Ids, and the parameter mappings
 * as a child Parameters element. Deserialize reverses this, parsing the expression and resolving
 * the Ids through the entity and process definition services. Parts that do not resolve are left
 * unset instead of failing, and parameter mappings are read back only when the process property
 * resolves. Both directions log exceptions and rethrow them.
 */
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Entity;
using System;
using System.Linq;
using System.Xml.Linq;

namespace MiriRa.Process
{
    public class RetrieveEventParametersNodeXmlSerializer : ProcessNodeXmlSerializerBase
    {
        public override XName NodeName => "RetrieveEventParametersNode";

        public RetrieveEventParametersNodeXmlSerializer(IProcessDiagramContext processDiagramContext, IProcessNodeFactory processNodeFactory)
            : base(processDiagramContext, processNodeFactory) { }

        public override IProcessNode Deserialize(XElement serializedElement, IOperatingContext operatingContext)
        {
            try
            {
                RetrieveEventParametersNode processNode = ProcessNodeFactory.CreateNode<RetrieveEventParametersNode>(ProcessDiagramContext);

                string uiEventVariableExpressionText = serializedElement.OptionalAttribute("UiEventVariable");

                if (uiEventVariableExpressionText.IsNotEmpty())
                {
                    // The text is the Convert.ToString form written by Serialize, so it must parse
                    // back through the diagram context.
                    processNode.UiEventVariable = ProcessDiagramContext.ParseExpression(uiEventVariableExpressionText);
                }

                string entityDefinitionAttribute = serializedElement.OptionalAttribute("EntityDefinition");

                if (entityDefinitionAttribute.IsNotEmpty())
                {
                    // When no entity matches the Id, the node is returned with at most its event
                    // variable, and the process property and parameters are not read.
                    processNode.EntityDefinition = EntityDefinitionService.Current.FindById(Identifier.Parse(entityDefinitionAttribute));

                    if (processNode.EntityDefinition != null)
                    {
                        string processAttribute = serializedElement.OptionalAttribute("ProcessProperty");

                        if (processAttribute.IsNotEmpty())
                        {
                            Identifier processPropertyId = Identifier.Parse(processAttribute);
                            // The property is found by Id among the entity's process properties,
                            // while the validator matches by name.
                            ProcessEntityDefinitionProperty process = processNode.EntityDefinition.ProcessProperties.FirstOrDefault(property => property.Id == processPropertyId);

                            // The property is kept only if its process definition is still found;
                            // otherwise ProcessProperty stays unset and the saved parameters are
                            // skipped.
                            if(process != null && ProcessDefinitionService.Current.FindById(process.ProcessDefinition.Id) != null)
                            {
                                processNode.ProcessProperty = process;

                                DeserializeInputParameters(processNode, serializedElement);
                            }
                        }
                    }
                }

                return processNode;
            }
            catch (Exception ex)
            {
                string processDefinition = ExceptionLogger.Try(() => Convert.ToString(ProcessDiagramContext.ProcessDefinition));
                ExceptionLogger.LogException(ex, "deserializing [{0}] on [{1}]", NodeName, processDefinition);
                // throw; rethrows the original exception after logging, so callers see the
                // deserialization failure itself.
                throw;
            }
        }

        public override XElement Serialize(IProcessNode processNode)
        {
            try
            {
                Guard.NullArgument(processNode);
                var retrieveEventParametersNode = (RetrieveEventParametersNode)processNode;                

                XElement serializedElement = new XElement(NodeName);

                if (retrieveEventParametersNode.UiEventVariable != null)
                {
                    serializedElement.SetAttributeValue("UiEventVariable", Convert.ToString(retrieveEventParametersNode.UiEventVariable));
                }

                if (retrieveEventParametersNode.EntityDefinition != null)
                {
                    // Ids are written as text and read back with Identifier.Parse, so their string
                    // form must round-trip.
                    serializedElement.SetAttributeValue("EntityDefinition", retrieveEventParametersNode.EntityDefinition.Id);
                }

                if (retrieveEventParametersNode.ProcessProperty != null)
                {
                    serializedElement.SetAttributeValue("ProcessProperty", retrieveEventParametersNode.ProcessProperty.Id);
                }

                // Called whether or not a process property is set, so mappings may be written that
                // Deserialize will not read back unless the process resolves.
                SerializeInputParameters(retrieveEventParametersNode, serializedElement);

                return serializedElement;
            }
            catch (Exception exception)
            {
                string serializationContext = ExceptionLogger.Try(() => Convert.ToString(processNode.DiagramContext.ProcessDefinition));
                string nodeContext = ExceptionLogger.Try(() => Convert.ToString(processNode));
                ExceptionLogger.LogException(exception, "serializing [{0}] on [{1}]", nodeContext, serializationContext);
                throw;
            }
        }

        /// <summary>
        /// Descendants searches the whole subtree, so the first Parameters element at any depth is
        /// used, and Parameter elements nested at any depth below it are read. AddParameterMapping
        /// takes Target first, which holds the expression text, then Source, the variable member
        /// name.
        /// </summary>
        private void DeserializeInputParameters(RetrieveEventParametersNode retrieveEventParametersNode, XElement serializedElement)
        {
            // Clearing first keeps mappings already on the node from mixing with the saved ones.
            retrieveEventParametersNode.RemoveAllParameterMappings();
            var parametersElement = serializedElement.Descendants("Parameters").FirstOrDefault();

            if (parametersElement != null)
            {
                foreach (XElement variableMappingElement in parametersElement.Descendants("Parameter"))
                {
                    string source = variableMappingElement.RequiredAttribute("Source");
                    string target = variableMappingElement.RequiredAttribute("Target");

                    // Each Parameter element adds one mapping, in document order; Source and
                    // Target are read as required attributes.
                    retrieveEventParametersNode.AddParameterMapping(target, source);
                }
            }
        }

        /// <summary>
        /// Example: a mapping from an expression that prints as orderTotal to a variable with
        /// MemberName Amount is written as a Parameter element with Source "Amount" and Target
        /// "orderTotal".
        /// </summary>
        private void SerializeInputParameters(RetrieveEventParametersNode retrieveEventParametersNode, XElement serializedElement)
        {
            var parameterMappings = retrieveEventParametersNode.RetrieveParameterMappings();

            if (parameterMappings != null && parameterMappings.Any())
            {
                var parametersElement = new XElement("Parameters");
                // The Parameters element is added before the null check below, so mappings that
                // all lack a variable still leave an empty Parameters element.
                serializedElement.Add(parametersElement);

                foreach (var parameterMapping in parameterMappings)
                {
                    // Mappings without a target variable are not written, so they do not survive a
                    // save and load.
                    if (parameterMapping.Value != null)
                    {
                        var parameterElement = new XElement("Parameter");
                        parametersElement.Add(parameterElement);
                        parameterElement.SetAttributeValue("Source", parameterMapping.Value.MemberName);
                        parameterElement.SetAttributeValue("Target", parameterMapping.Key);
                    }
                }
            }
        }
    }
}
