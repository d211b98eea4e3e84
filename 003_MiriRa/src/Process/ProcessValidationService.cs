using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.CorrectionProcess;
using MiriRa.TypeDefinition;
using MiriRa.Validation;
using MiriRa.VariableDefinition;

namespace MiriRa.Process
{
    /// <summary>
    /// Validation service for BT process definitions.
    /// </summary>
    public class ProcessValidationService : IModelValidationService<IProcessDefinition>
    {
        /// <summary>
        /// Used to cache validators after first loaded.
        /// </summary>
        private readonly ConcurrentDictionary<string, NodeValidatorBase> _validators;
        
/// <summary>
/// Constructor - node validators are loaded and cached on first use.
/// </summary>
public ProcessValidationService()
{
                _validators = new ConcurrentDictionary<string, NodeValidatorBase>();
}

/// <summary>
/// Perform some basic validation for the given process definition.
/// </summary>
/// <param name="processDefinition">The definition to validate.</param>
/// <param name="operatingContext"></param>
/// <returns>A list of validations.</returns>
public IEnumerable<ValidationResult> Validate(IProcessDefinition processDefinition, IOperatingContext operatingContext)
{
try
{
    var variableDefinitions = processDefinition.RetrieveInputOutputVariables();


    // If any input or output type resolves to a different replacement type in this operating
    // context, validation runs on a clone with the types substituted. This leaves the caller's
    // definition unchanged.
    var differentTypes = false;
    foreach (var variableDefinition in variableDefinitions)
    {
        if (!Equals(variableDefinition.DataType,
            variableDefinition.DataType.FindReplacementType(operatingContext)))
        {
            differentTypes = true;
            break;
        }
    }

    // Union removes duplicate results and keeps the first occurrence, in the order listed.
    if (differentTypes == false)
        return
            Validate(processDefinition)
                .Union(ValidateVariableTypes(processDefinition))
                .Union(ValidateDiagramStructure(processDefinition))
                .Union(ValidateNodesAndVariableUsage(processDefinition));


    // Only the clone's variable types are rewritten. The results therefore refer to the clone
    // rather than to processDefinition.
    var updated = (IProcessDefinition) processDefinition.Clone();
    foreach (var variableDefinition in updated.RetrieveInputOutputVariables())
    {
        var v = (IBasicVariableDefinition) variableDefinition;
        v.DataType = v.DataType.FindReplacementType(operatingContext);
    }
    return
        Validate(updated)
            .Union(ValidateVariableTypes(updated))
            .Union(ValidateDiagramStructure(updated))
            .Union(ValidateNodesAndVariableUsage(updated));
}
catch (Exception exception)
{
    ExceptionLogger.LogException(exception, "validating process [{0}]", processDefinition);
    // Exceptions are logged with the definition for context and then rethrown unchanged. Only
    // exceptions raised in this method are caught; the iterator-based checks run lazily, when the
    // caller enumerates the results.
    throw;
}
        }

        /// <summary>
        /// Perform some basic validation for the given process definition.
        /// </summary>
        /// <param name="processDefinition">The definition to validate.</param>
        /// <returns>A list of validations.</returns>
        private IEnumerable<ValidationResult> Validate(IProcessDefinition processDefinition)
        {
            // The owner can be null. The base and forward behavior messages below read Owner.Name
            // without checking it, so they assume an owner is present.
            if (processDefinition.Owner != null && processDefinition.Owner.IsMissingModel)
            {
                yield return ValidationResult.CreateMissingItemError(
                    processDefinition,
                    $"The owner '{processDefinition.Owner.Name}' of behavior '{processDefinition.Name}' is missing.'");
            }

            if (processDefinition.IsMissingModel)
            {
                yield return ValidationResult.CreateMissingItemError(
                    processDefinition,
                    $"The behavior '{processDefinition.Name}' on '{processDefinition.Owner?.Name}' is missing.");
            }

            var baseProcess = processDefinition.BaseProcessDefinition;
            if (baseProcess != null && baseProcess.IsMissingModel)
            {
                yield return ValidationResult.CreateMissingItemError(
                    processDefinition,
                    $"The behavior '{processDefinition.Name}' on '{processDefinition.Owner.Name}' is missing its base process.");
            }

            var correctionDefinition = processDefinition as ICorrectionProcessDefinition;
            // A correction definition is assumed to always have a forward definition. It is
            // dereferenced without a null check.
            if (correctionDefinition != null && correctionDefinition.ForwardProcessDefinition.IsMissingModel)
            {
                yield return ValidationResult.CreateMissingItemError(
                    processDefinition,
                    $"The correction behavior '{processDefinition.Name}' on '{processDefinition.Owner.Name}' is missing its forward behavior.");
            }
        }
        
        /// <summary>
        /// Perform some basic validation for the given process definition.
        /// </summary>
        /// <param name="processDefinition">The definition to validate.</param>
        /// <returns>A list of validations.</returns>
        private IEnumerable<ValidationResult> ValidateDiagramStructure(IProcessDefinition processDefinition)
        {
            var processDiagramModel = processDefinition.RetrieveProcessModel() as ProcessDiagramModel;
            if (processDiagramModel == null)
            {
                yield return ValidationResult.CreateError(processDefinition, $"No process diagram present.");

                // The remaining checks need the diagram, so only this one error is returned.
                yield break;
            }

            var allNodesList = processDiagramModel.ProcessNodes.OfType<IProcessNode>().ToList();

            var startNodeCount = allNodesList.OfType<StartNode>().Count();
            if (startNodeCount != 1)
                yield return ValidationResult.CreateWarning(processDefinition, $"There must be one and only one start node, there are currently '{startNodeCount}'");

            var endNodeCount = allNodesList.OfType<EndNode>().Count();
            if (endNodeCount != 1)
                yield return ValidationResult.CreateWarning(processDefinition,
                    $"There must be one and only one end node, there are currently '{endNodeCount}'");

            // Start and comment nodes have no inbound connections by design. Nodes nested directly
            // in a RepeatNode are entered through their parent rather than through a connection,
            // so they are excluded as well.
            var allNodes = allNodesList.Where(
                node =>
                    !(node is StartNode) &&
                    !(node is CommentNode) &&
                    (node.InboundConnectedNodes.Any() == false && (node as NestableNode)?.Parent as RepeatNode == null));

            foreach (var node in allNodes)
            {
                yield return
                    ValidationResult.CreateWarning(processDefinition,
                        $"The node '{node.NodeText}' is not reachable in any call path.");
            }
        }

        /// <summary>
        /// Perform some basic validation for the given process definition.
        /// </summary>
        /// <param name="processDefinition">The definition to validate.</param>
        /// <returns>A list of validations.</returns>
        private IEnumerable<ValidationResult> ValidateNodesAndVariableUsage(IProcessDefinition processDefinition)
        {
            var result = new List<ValidationResult>();

            // Signature providers carry no body to analyse, so node-level and variable-usage
            // checks are skipped.
            if (processDefinition.IsSignatureProvider)
                return result;

            //send to every node and get it to validate itself - if validator exists.
            var processDiagram = (ProcessDiagramModel) processDefinition.RetrieveProcessModel();
            if (processDiagram == null)
                return result;

            var seenWrites = new HashSet<IVariableDefinition>();
            var seenReads = new HashSet<IVariableDefinition>();
            var variableDefinitions = processDiagram.DiagramContext.VariableDefinitions;

            // input variables are written before the process starts
            seenWrites.AddRange(variableDefinitions.Where(v => v.VariableType == VariableDefinition.VariableType.Input || v.VariableType == VariableDefinition.VariableType.InputOutput));
            foreach (var node in processDiagram.RetrieveNodesInExecutionOrder())
            {
                var validator = ValidatorForNode(node);

                if (validator == null) continue; //no validator for this type of node.

                result.AddRange(validator.Validate(node));

                // no validation issues are being extricated - can only *and should only* be validation issues from validator, e..g does the variable exist
                // not as a consequence of reading the variable
                var readVariables = new HashSet<IVariableDefinition>(validator.ReadVariables);
                seenReads.AddRange(readVariables);
                var invalidWriterVariable = validator.WrittenVariables.FirstOrDefault(v => !v.IsSettable);
                if (invalidWriterVariable != null)
                {
                    result.Add(ValidationResult.CreateWarning(node.DiagramContext.ProcessDefinition, node,
                        $"Cannot assign a value to '{invalidWriterVariable.MemberName}' - it is read-only."));
                }

                // Writes are recorded after the node's reads are checked against seenWrites. A
                // node that both reads and writes the same variable is not treated as having set
                // it before reading.
                foreach (var writerVariable in validator.WrittenVariables)
                {
                    seenWrites.Add(writerVariable);
                }

                // only process if there variables weren't written - otherwise we'll get false positives
                if (seenWrites.IsSupersetOf(readVariables)) continue;

                // Variables are only reported at the first node that reads them before any write.
                // Later nodes that read them pass once a write has been seen, because writes are
                // added to seenWrites before this check.
                readVariables.ExceptWith(seenWrites);
                //whatever is left is not in the expected reads list, means the user hasn't written to variables before reading from them.
                var dodgyVariables = readVariables.Where(variable => variable.VariableType == VariableDefinition.VariableType.Local || IsOutputVariable(variable, variableDefinitions)).ToList();
                if (dodgyVariables.Count <= 0) continue;
                
                var seed = string.Empty;
                // For example, the names a and b join to "a,b," and trimming gives "a,b". The
                // never-read message below joins with ", " instead.
                var unsetVariables = dodgyVariables.Aggregate(seed, (current, variable) => current + variable.MemberName + ",")
                    .TrimEnd(',', ' ');
                var plural = dodgyVariables.Count > 1;
                var unsetVariableDescription = plural ? $"The variables '{unsetVariables}' are used before they are initialized." : $"The variable '{unsetVariables}' is used before it is initialized.";
                result.Add(ValidationResult.CreateWarning(node.DiagramContext.ProcessDefinition, unsetVariableDescription));
            }
            
            // This is true when any CustomIlNode exists. The output and
            // unused-variable checks are skipped in that case, since reads and writes made inside
            // such a node are not tracked here.
            var hasCustomIlNode = processDiagram.Nodes.OfType<CustomIlNode>().Any();

            // Diagrams with two nodes or fewer are skipped. A bare start/end diagram would
            // otherwise report every output as never assigned.
            if (HasLotsOfNodes(processDiagram) && !hasCustomIlNode)
            {

                HandleProcessInputCase(processDefinition, variableDefinitions, seenWrites, result);
                HandleCustomIlCase(processDefinition, seenReads, seenWrites, result);
            }


            return result;
        }


        /// <summary>
        /// Checks that the input and output variables of the given process definition have a known type.
        /// </summary>
        /// <param name="processDefinition">The definition to validate.</param>
        /// <returns>A list of validations.</returns>
        private IEnumerable<ValidationResult> ValidateVariableTypes(IProcessDefinition processDefinition)
        {
            var result = new List<ValidationResult>();
            foreach (var variableDefinition in processDefinition.RetrieveInputOutputVariables())
            {
                var validationResult = ValidateVariableType(processDefinition, variableDefinition);
                if (validationResult != null)
                {
                    result.Add(validationResult);
                }
            }
            return result;
        }

        private ValidationResult ValidateVariableType(IProcessDefinition processDefinition, IVariableDefinition variableDefinition)
        {
            if (variableDefinition.DataType is InvalidTypeDefinition || variableDefinition.DataType is MissingTypeDefinition)
            {
                var description = $"The {variableDefinition.VariableType} '{variableDefinition.MemberName}' on '{processDefinition.Name}' has a missing type.";
                return ValidationResult.CreateError(processDefinition, description);
            }
            return null;
        }

        private NodeValidatorBase ValidatorForNode(IProcessNode node)
        {
            // Validators are found by naming convention, as the node's full type name plus
            // "Validator", in this assembly. Node types without such a class get no node-level
            // validation.
            var key = node.GetType().FullName + "Validator";
            NodeValidatorBase validator;
            // A missing validator type is not cached, so the reflection lookup repeats for that
            // node type on every validation. When two threads race, TryAdd keeps the first
            // instance and this call returns its own copy.
            if (!_validators.TryGetValue(key, out validator))
            {
                var validatorType = Assembly.GetExecutingAssembly().GetType(node.GetType().FullName + "Validator", false);
                if (validatorType != null)
                {
                    // If the type found does not derive from NodeValidatorBase, the result is
                    // null, and null is cached for that key.
                    validator = Activator.CreateInstance(validatorType) as NodeValidatorBase;
                    _validators.TryAdd(key, validator);
                }
            }
            return validator;
        }

        private static bool HasLotsOfNodes(IProcessDiagramModel diagram)
        {
            // With the expected one start and one end node, a count of 3 means at least one node
            // does real work.
            return diagram.Nodes.Count > 2; //To stop false positives of read input
        }

        private static bool IsOutputVariable(IVariableDefinition variableDefinition, IEnumerable<IVariableDefinition> variables)
        {
            return variableDefinition.VariableType == VariableDefinition.VariableType.Output && variables.Contains(variableDefinition);
        }

        private static void HandleProcessInputCase(IProcessDefinition processDefinition,
            IEnumerable<IVariableDefinition> variables, 
            HashSet<IVariableDefinition> seenWrites, 
            List<ValidationResult> result)
        {
            foreach (
            var variableDefinition in
            variables.Where(
                variableDefinition =>
                    variableDefinition.VariableType == VariableDefinition.VariableType.Output &&
                    variables.Contains(variableDefinition)))
            {
                if (seenWrites.Contains(variableDefinition))
                {
                    continue;
                }
                result.Add(
                    ValidationResult.CreateWarning(processDefinition,
                        $"Output variable '{variableDefinition.MemberName}' is never assigned."));
            }
        }

        private static void HandleCustomIlCase(
            IProcessDefinition processDefinition, 
            HashSet<IVariableDefinition> seenReads, 
            HashSet<IVariableDefinition> seenWrites,
            List<ValidationResult> result)
        {
            // This mutates the caller's seenWrites set, so it must run after
            // HandleProcessInputCase, which still needs the full set of written variables.
            if (seenReads.IsSupersetOf(seenWrites)) return;
            seenWrites.ExceptWith(seenReads);
            var unuseds = seenWrites.Where(variableDefinition => variableDefinition.VariableType == VariableDefinition.VariableType.Local).ToList();
            // Only local variables are reported as never read; written inputs and outputs that no
            // node reads are not flagged.
            if (unuseds.Count <= 0) return;
            var seed = string.Empty;
            var variablesNeverRead = unuseds.Aggregate(seed, (current, variable) => current + variable.MemberName + ", ")
                .TrimEnd(',', ' ');
            var plural = unuseds.Count > 1;
            var assignedVariablesDescription = plural ? $"The variables '{variablesNeverRead}' are initialized but never read." : $"The variable '{variablesNeverRead}' is initialized but never read.";
            result.Add(ValidationResult.CreateWarning(processDefinition, assignedVariablesDescription));
        }
    }
}
