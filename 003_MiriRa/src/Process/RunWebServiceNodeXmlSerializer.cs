/*
 * Converts a run-web-service process node to and from an XML element named RunWebServiceNode.
 * Deserialize creates the node through the factory and resolves the service reference and service
 * process from id attributes. It then reads two flags, parses the input and output assignment
 * lists against the service's parameter types, and registers the target variable. Serialize writes
 * the same attributes back and uses WriteVariableAssignments for each list, while
 * ParseVariableAssignments is the matching reader. Both public methods log failures with the
 * process definition as context and then rethrow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.BoundedContext;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using MiriRa.WebService;
using Renravel.Common.Identifiers;
using System.Runtime.CompilerServices;

namespace MiriRa.Process
{
    public class RunWebServiceNodeXmlSerializer : ProcessNodeXmlSerializerBase
    {
        /// <summary>
        /// The element name is used both when writing the node and in log messages.
        /// </summary>
        public override XName NodeName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return "RunWebServiceNode"; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RunWebServiceNodeXmlSerializer(IProcessDiagramContext processDiagramContext,
                                              IProcessNodeFactory processNodeFactory)
            : base(processDiagramContext, processNodeFactory)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IProcessNode Deserialize(XElement serializedElement, IOperatingContext operatingContext)
        {
            try
            {
                // The node is created first, so the target variable is registered even when no
                // service process can be resolved.
                var node = ProcessNodeFactory.CreateNode<RunWebServiceNode>(ProcessDiagramContext);
                var serviceReferenceId = serializedElement.OptionalAttribute("ServiceReferenceId");
                IServiceReferenceDefinition serviceReferenceDefinition = null;

                if (serviceReferenceId.IsNotEmpty())
                {
                    // Any model that is not a service reference definition gives null here, which
                    // leaves the later fallback to apply.
                    serviceReferenceDefinition = ModelDefinitionServicesUtil.FindModelById(Identifier.Parse(serviceReferenceId)) as IServiceReferenceDefinition;
                }

                var serviceProcessIdValue = serializedElement.OptionalAttribute("ServiceProcessId");
                // Missing flags default to false, which matches Serialize writing them only when
                // true.
                var runAsEvent = serializedElement.OptionalAttribute("RunAsEvent", false);
                var suppressValidations = serializedElement.OptionalAttribute("SuppressValidations", false);

                if (serviceProcessIdValue.IsNotEmpty())
                {
                    var serviceProcessDefinition = ModelDefinitionServicesUtil.FindModelById(Identifier.Parse(serviceProcessIdValue)) as IWebServiceProcessDefinition;
                    // If the id does not resolve to a web service process, the node keeps its
                    // defaults for the service, both flags and both assignment lists.
                    if (serviceProcessDefinition != null)
                    {
                        // An explicit ServiceReferenceId takes precedence. Otherwise the process's
                        // own reference is used, and the as cast gives null if it is not the
                        // concrete ServiceReferenceDefinition.
                        if (serviceReferenceDefinition == null)
                            serviceReferenceDefinition = serviceProcessDefinition.ServiceReference as ServiceReferenceDefinition;

                        node.ServiceReferenceDefinition = serviceReferenceDefinition;
                        node.ServiceProcessDefinition = serviceProcessDefinition;
                        node.RunAsEvent = runAsEvent;
                        node.SuppressValidations = suppressValidations;
                        // Assignments are matched by name against the resolved process's current
                        // parameter types, so names the service no longer declares are dropped.
                        node.InputVariableAssignments = ParseVariableAssignments(serializedElement, node.ServiceProcessDefinition.InputParameterTypes, "InputVariables", "InputVariable", VariableType.ServiceInput);
                        node.OutputVariableAssignments = ParseVariableAssignments(serializedElement, node.ServiceProcessDefinition.OutputParameterTypes, "OutputVariables", "OutputVariable", VariableType.ServiceOutput);
                    }
                }

                node.RegisterTargetVariableFromName(serializedElement.OptionalAttribute("VariableId"));

                return node;
            }
            catch (Exception ex)
            {
                // The process definition is described through ExceptionLogger.Try for the log
                // message, and throw; then rethrows the original exception with its stack trace.
                var diagramContext = ExceptionLogger.Try(() => Convert.ToString(ProcessDiagramContext.ProcessDefinition));
                ExceptionLogger.LogException(ex, "deserializing [{0}] on [{1}]", NodeName, diagramContext);
                throw;
            }
        }

        /// <summary>
        /// Writes one container element with a child per assignment, holding the member name and
        /// the expression's text. A null or empty dictionary writes no container at all.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteVariableAssignments(string parentName, string elementName, Dictionary<IVariableDefinition, IExpression> variableAssignments, XElement parentElement)
        {
            if (variableAssignments != null && variableAssignments.Any())
            {
                var inputElement = new XElement(parentName);
                parentElement.Add(inputElement);

                foreach (var inputVariable in variableAssignments)
                {
                    var variableElement = new XElement(elementName);
                    // Convert.ToString turns a null expression into an empty string, and
                    // ParseVariableAssignments skips blank values, so such an entry does not
                    // survive a round trip.
                    string value = Convert.ToString(inputVariable.Value);

                    inputElement.Add(variableElement);

                    variableElement.SetAttributeValue("Name", inputVariable.Key.MemberName);
                    variableElement.SetAttributeValue("Value", value);
                }
            }
        }

        /// <summary>
        /// Reads the first descendant container with the given name and builds a new variable
        /// definition for each child whose Name is a known parameter, mapped to its parsed
        /// expression. With no container or no type dictionary, the result is an empty dictionary
        /// rather than null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Dictionary<IVariableDefinition, IExpression> ParseVariableAssignments(
            XElement serializedElement,
            IDictionary<string, ITypeDefinition> currentInputTypeDefinitions,
            string parentName,
            string elementName,
            VariableType variableType)
        {
            var inputVariablesElement = serializedElement.Descendants(parentName).FirstOrDefault();
            var results = new Dictionary<IVariableDefinition, IExpression>();
            if (inputVariablesElement != null && currentInputTypeDefinitions != null)
            {
                // Descendants matches at any depth, so nested elements with the same name are
                // included as well.
                foreach (var inputVariableElement in inputVariablesElement.Descendants(elementName))
                {
                    // A child without a Name attribute goes through RequiredAttribute, while
                    // unknown names are simply ignored by the TryGetValue check below.
                    var name = inputVariableElement.RequiredAttribute("Name");
                    ITypeDefinition typeDefinition;
                    if (currentInputTypeDefinitions.TryGetValue(name, out typeDefinition))
                    {
                        var value = inputVariableElement.OptionalAttribute("Value");

                        // Blank or whitespace values produce no entry. For example, Value="" or
                        // Value="  " for a declared parameter is ignored and no variable
                        // definition is created.
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            var expression = ProcessDiagramContext.ParseExpression(value);
                            // Each entry gets a fresh variable definition of the given kind
                            // (service input or output), typed from the service's parameter
                            // dictionary.
                            results.Add(new VariableDefinition.VariableDefinition(name, typeDefinition,
                                                                                  variableType), expression);
                        }
                    }
                }
            }

            return results;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override XElement Serialize(IProcessNode node)
        {
            try
            {
                Guard.NullArgument(node);

                var serializedElement = new XElement(NodeName);
                var runServiceNode = (RunWebServiceNode)node;

                // If the resulting value is null, XElement.SetAttributeValue writes no attribute,
                // so an unset reference or process leaves no id behind for Deserialize to resolve.
                serializedElement.SetAttributeValue("ServiceReferenceId",
                                                    runServiceNode.ServiceReferenceDefinition.IfNotNull(
                                                        x => x.Id));

                serializedElement.SetAttributeValue("ServiceProcessId",
                                                    runServiceNode.ServiceProcessDefinition.IfNotNull(
                                                        x => x.Id));

                // The target variable's text form is stored under VariableId, which Deserialize
                // passes to RegisterTargetVariableFromName.
                serializedElement.SetAttributeValue("VariableId",
                                                    runServiceNode.TargetVariable);

                // Flags are written only when true. On reading, an absent attribute defaults back
                // to false, so both states round-trip.
                if (runServiceNode.RunAsEvent)
                {
                    serializedElement.SetAttributeValue("RunAsEvent", runServiceNode.RunAsEvent);
                }

                if (runServiceNode.SuppressValidations)
                {
                    serializedElement.SetAttributeValue("SuppressValidations", runServiceNode.SuppressValidations);
                }

                // Input and output lists use separate container and child names, which Deserialize
                // reads back with the same names.
                WriteVariableAssignments("InputVariables", "InputVariable",
                                         runServiceNode.InputVariableAssignments, serializedElement);
                WriteVariableAssignments("OutputVariables", "OutputVariable",
                                         runServiceNode.OutputVariableAssignments, serializedElement);

                return serializedElement;
            }
            catch (Exception ex)
            {
                // Both the process definition and the node itself are described through
                // ExceptionLogger.Try for the log message before the exception is rethrown.
                var diagramContext = ExceptionLogger.Try(() => Convert.ToString(node.DiagramContext.ProcessDefinition));
                var value = ExceptionLogger.Try(() => Convert.ToString(node));
                ExceptionLogger.LogException(ex, "serializing [{0}] on [{1}]", value, diagramContext);
                throw;
            }
        }
    }
}
