/*
 * Converts an external-process node to and from an XML element, and rebuilds its links to an
 * external reference definition, an external process definition and parameter assignments.
 * Deserialize reads the optional id attributes and looks them up through the model-definition and
 * external-process-definition services. It then matches the named child elements against the
 * process definition's input and output parameters, parsing each value as an expression. Serialize
 * writes the same ids, the target variable and both assignment dictionaries in the layout that
 * Deserialize reads. Both methods log any failure together with the owning process definition and
 * rethrow the original exception.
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
using MiriRa.ExternalService;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using MiriRa.WebService.Interface;

namespace MiriRa.Process
{
    public class RunExternalProcessNodeXmlSerializer : ProcessNodeXmlSerializerBase
    {
        public override XName NodeName
        {
            get { return "RunExternalProcessNode"; }
        }

        public RunExternalProcessNodeXmlSerializer(IProcessDiagramContext processDiagramContext, IProcessNodeFactory processNodeFactory)
            : base(processDiagramContext, processNodeFactory)
        {

        }

        /// <summary>
        /// An explicit ExternalReferenceId takes precedence, and the process definition's own
        /// reference is only a fallback. If the process id does not resolve, the node comes back
        /// with no definitions and no assignments, and the target variable is still registered.
        /// </summary>
        public override IProcessNode Deserialize(XElement serializedElement, IOperatingContext operatingContext)
        {
            try
            {
                RunExternalProcessNode node = ProcessNodeFactory.CreateNode<RunExternalProcessNode>(ProcessDiagramContext);
                IExternalReferenceDefinition externalReferenceDefinition = null;

                string externalReferenceIdString = serializedElement.OptionalAttribute("ExternalReferenceId");

                if (externalReferenceIdString.IsNotEmpty())
                {
                    // The as cast yields null when the found model is not an external reference,
                    // so an id of the wrong kind ends up using the fallback below.
                    externalReferenceDefinition = ModelDefinitionServicesUtil.FindModelById(Identifier.Parse(externalReferenceIdString))
                        as IExternalReferenceDefinition;
                }

                string externalProcessIdString = serializedElement.OptionalAttribute("ExternalProcessId");
                if (externalProcessIdString.IsNotEmpty())
                {
                    Identifier externalProcessId = Identifier.Parse(externalProcessIdString);
                    var externalProcessDefinition = ExternalProcessDefinitionService.Current.FindById(externalProcessId);

                    if (externalProcessDefinition != null)
                    {
                        // The process definition's reference fills in only when the attribute was
                        // absent or did not resolve to an external reference.
                        if (externalReferenceDefinition == null)
                        {
                            externalReferenceDefinition = externalProcessDefinition.ExternalReference;
                        }

                        node.ExternalReferenceDefinition = externalReferenceDefinition;
                        node.ExternalProcessDefinition = externalProcessDefinition;
                        // Inputs are tagged ExternalProcessInput and outputs ServiceOutput, so the
                        // same parameter name can appear in both dictionaries under different
                        // variable types.
                        node.InputVariableAssignments =
                            DeserializeVariableAssignments(
                                serializedElement,
                                node.ExternalProcessDefinition.InputParameters.ToList(),
                                "InputVariables",
                                "InputVariable",
                                VariableType.ExternalProcessInput);
                        node.OutputVariableAssignments =
                            DeserializeVariableAssignments(
                                serializedElement,
                                node.ExternalProcessDefinition.OutputParameters.ToList(),
                                "OutputVariables",
                                "OutputVariable",
                                VariableType.ServiceOutput);
                    }
                    else
                    {
                        // On this path any InputVariables and OutputVariables elements in the XML
                        // are not read, so their assignments are not restored onto the node.
                        ExternalProcessDefinitionService.Current.CreateMissingExternalProcess(externalProcessId,
                            ProcessDiagramContext.OwnerModelDefinition.LibraryDefinition.LibraryDco);
                    }
                }

                // Runs on every path, including when there is no ExternalProcessId attribute, so
                // the target variable is restored even when the node has no process.
                node.RegisterTargetVariableFromName(serializedElement.OptionalAttribute("VariableId"));

                return node;
            }
            catch (Exception exception)
            {
                // The description is built inside ExceptionLogger.Try, kept apart from the
                // original failure, and throw; rethrows that failure with its stack trace intact.
                string diagramContextDescription = ExceptionLogger.Try(() => Convert.ToString(ProcessDiagramContext.ProcessDefinition));
                ExceptionLogger.LogException(exception, "deserializing [{0}] on [{1}]", NodeName, diagramContextDescription);
                throw;
            }
        }

        /// <summary>
        /// The cast throws for any node that is not a RunExternalProcessNode, and that failure is
        /// logged and rethrown like any other.
        /// </summary>
        public override XElement Serialize(IProcessNode node)
        {
            try
            {
                Guard.NullArgument(node);

                var runExternalProcessNode = (RunExternalProcessNode)node;
                var serializedElement = new XElement(NodeName);

                // When a definition is null, IfNotNull passes null, and SetAttributeValue with
                // null writes no attribute, which matches the OptionalAttribute reads in
                // Deserialize.
                serializedElement.SetAttributeValue("ExternalReferenceId", runExternalProcessNode.ExternalReferenceDefinition.IfNotNull(d => d.Id));
                serializedElement.SetAttributeValue("ExternalProcessId", runExternalProcessNode.ExternalProcessDefinition.IfNotNull(d => d.Id));
                // Written as the value's string form and read back by
                // RegisterTargetVariableFromName.
                serializedElement.SetAttributeValue("VariableId", runExternalProcessNode.TargetVariable);
                Serialize(
                    "InputVariables",
                    "InputVariable",
                    runExternalProcessNode.InputVariableAssignments,
                    serializedElement);

                Serialize(
                    "OutputVariables",
                    "OutputVariable",
                    runExternalProcessNode.OutputVariableAssignments,
                    serializedElement);

                return serializedElement;
            }
            catch (Exception exception)
            {
                // The node may be null here because Guard rejected it, so its descriptions are
                // built inside ExceptionLogger.Try.
                string diagramContextDescription = ExceptionLogger.Try(() => Convert.ToString(node.DiagramContext.ProcessDefinition));
                string nodeDescription = ExceptionLogger.Try(() => Convert.ToString(node));
                ExceptionLogger.LogException(exception, "serializing [{0}] on [{1}]", nodeDescription, diagramContextDescription);
                throw;
            }
        }

        /// <summary>
        /// Writes nothing for a null or empty dictionary, so no empty container is emitted, and
        /// Deserialize then returns an empty dictionary. Each entry's Name is the key's MemberName,
        /// which Deserialize compares with the parameter names.
        /// </summary>
        private void Serialize(
            string containerName,
            string childName,
            Dictionary<IVariableDefinition, IExpression> variableAssignments,
            XElement serializedElement)
        {
            if (variableAssignments != null && variableAssignments.Any())
            {
                var container = new XElement(containerName);
                serializedElement.Add(container);

                foreach (var assignment in variableAssignments)
                {
                    var inputElement = new XElement(childName);
                    // Convert.ToString turns a null expression into an empty string, and
                    // Deserialize skips blank values, so an entry with a null value is not
                    // restored.
                    var value = Convert.ToString(assignment.Value);
                    container.Add(inputElement);
                    inputElement.SetAttributeValue("Name", assignment.Key.MemberName);
                    inputElement.SetAttributeValue("Value", value);
                }
            }
        }

        /// <summary>
        /// Builds a new dictionary and never returns null. It reads only the first container with
        /// the given name found anywhere below the element. Child elements whose Name matches no
        /// parameter are dropped. For example, with parameters Amount and Date, the entries
        /// Name="Amount" Value="x + 1" and Name="Other" give one assignment, for Amount.
        /// </summary>
        private Dictionary<IVariableDefinition, IExpression> DeserializeVariableAssignments(
            XElement serializedElement,
            List<ExternalProcessParameter> parameters,
            string variablesContainerName,
            string variableName,
            VariableType variableType)
        {
            // Descendants searches the whole subtree, not only direct children, so a matching
            // element nested deeper is also accepted.
            var variablesElement = serializedElement.Descendants(variablesContainerName).FirstOrDefault();
            var variableAssignments = new Dictionary<IVariableDefinition, IExpression>();

            if (variablesElement != null && parameters != null)
            {
                foreach (var variableElement in variablesElement.Descendants(variableName))
                {
                    var name = variableElement.RequiredAttribute("Name");
                    // String equality on the name, so the match is case-sensitive and the first
                    // parameter with that name wins.
                    var parameter = parameters.FirstOrDefault(parameter1 => parameter1.Name == name);

                    if (parameter != null)
                    {
                        var value = variableElement.OptionalAttribute("Value");
                        // An empty or whitespace Value means no assignment, so ParseExpression is
                        // never given blank text.
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            IExpression valueExpression = ProcessDiagramContext.ParseExpression(value);
                            // The key is a new VariableDefinition built from the parameter's name
                            // and data type, not an instance taken from the definition.
                            variableAssignments.Add(new VariableDefinition.VariableDefinition(parameter.Name, parameter.DataType, variableType), valueExpression);
                        }
                    }
                }
            }

            return variableAssignments;
        }
    }
}
