using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Collection;
using Renravel.Common.Utility;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.TypeDefinition;

namespace MiriRa.Refactoring
{
  /// <summary>
  /// Collects parameter usages from process steps that call other processes or events. Each usage
  /// records the called process definition, the matched variable or name, and the node it was found
  /// on.
  /// </summary>
  public class ProcessParameterUsageProcessNodeVisitor : ProcessContainerProcessNodeVisitor
  {
    /// <summary>
    /// Our found usages.
    /// </summary>
    private readonly OrderedHashSet<IFoundUsage> processParameterUsages = new OrderedHashSet<IFoundUsage>();

    /// <summary>
    /// Our search criterion for finding usages of a process parameter.
    /// </summary>
    private readonly ParameterUsageSearchCriterion parameterUsageSearchCriterion;

    /// <summary>
    /// Our found usages.
    /// </summary>
    public override OrderedHashSet<IFoundUsage> FoundUsages => this.processParameterUsages;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="parameterUsageSearchCriterion">The search criterion that we should use for finding usages of process parameters.</param>
    public ProcessParameterUsageProcessNodeVisitor([NotNull] ParameterUsageSearchCriterion parameterUsageSearchCriterion)
    {
      Guard.NullArgument(parameterUsageSearchCriterion, nameof(parameterUsageSearchCriterion));

      this.parameterUsageSearchCriterion = parameterUsageSearchCriterion;
    }

    /// <summary>
    /// The CreateUiParameters node takes a process definition name (reference value exists in the BasicDefinition Definition or ExpressionValue Expression)
    /// and a set of parameter assignments. The name of the process definition is just a literal string, but the assignment values are IExpressions, so we need to visit all of
    /// them and continue to look for usages of the passed process parameter.
    /// </summary>
    /// <param name="createUiParametersNode">The node being visited.</param>
    public override void Visit(CreateUiParametersNode createUiParametersNode)
    {
      try
      {
        // A node with no process property, or one whose property has no definition yet, has
        // nothing to match against, so it adds no usage.
        if (  createUiParametersNode.ProcessProperty == null 
          || createUiParametersNode.ProcessProperty.ProcessDefinition == null)
        {
          return;
        }

        IProcessDefinition processDefinition = createUiParametersNode.ProcessProperty.ProcessDefinition;
        // Analyze assignments and see if any use the process parameter.
        foreach (ParameterAssignmentItem assignment in createUiParametersNode.Parameters)
        {
          // Every assignment is checked against the called process, not the process being visited,
          // because the assignment name is a parameter of the target.
          this.AddUsage(createUiParametersNode, processDefinition, assignment);
        }
      }
      catch (Exception e)
      {
        ExceptionLogger.LogException(e, "visiting the [{0}]",
          createUiParametersNode);
        throw;
      }
    }

    /// <summary>
    /// A process node that has in/out parameters.
    /// </summary>
    /// <param name="executeProcessNode">The node being visited.</param>
    public override void Visit(ExecuteProcessNode executeProcessNode)
    {
      try
      {
        // Without a process property there is no target definition, and
        // FindLocalParameterExpressionUsage would fail when it reads one.
        if (executeProcessNode.ProcessProperty == null)
        {
          return;
        }

        // First the inputs.
        foreach (KeyValuePair<IVariableDefinition, IExpression> entry in executeProcessNode.InputVariableAssignments.AsNullSafe()
          .Where(entry => Convert.ToString(entry.Value).IsNotEmpty()))
        {
          // Add input values
          IVariableDefinition variableDefinition = entry.Key;
          this.FindLocalParameterExpressionUsage(executeProcessNode, variableDefinition);
        }

        // Now the outputs.
        foreach (KeyValuePair<IVariableDefinition, IExpression> entry in executeProcessNode.OutputVariableAssignments.AsNullSafe()
          .Where(entry => Convert.ToString(entry.Value).IsNotEmpty()))
        {
          // Add output values
          IVariableDefinition variableDefinition = entry.Key;
          // Outputs use the same matching as inputs. A variable in both maps produces equal
          // usages, and the set keeps only the first.
          this.FindLocalParameterExpressionUsage(executeProcessNode, variableDefinition);
        }
      }
      catch (Exception e)
      {
        ExceptionLogger.LogException(e, "visiting the [{0}]",
          executeProcessNode);
        throw;
      }
    }

    /// <summary>
    /// A process node that has in/out parameters.
    /// </summary>
    /// <param name="runEventNode">The node being visited.</param>
    public override void Visit(RunEventNode runEventNode)
    {
      try
      {
        if (runEventNode.ProcessProperty == null)
        {
          return;
        }
        // First the inputs.
        foreach (KeyValuePair<IVariableDefinition, IExpression> entry in runEventNode.InputVariableAssignments.AsNullSafe()
          .Where(entry => Convert.ToString(entry.Value).IsNotEmpty()))
        {
          // Add input values
          IVariableDefinition variableDefinition = entry.Key;
          this.FindLocalParameterExpressionUsage(runEventNode, variableDefinition);
        }
      }
      catch (Exception e)
      {
        ExceptionLogger.LogException(e, "visiting the [{0}]",
          runEventNode);
        throw;
      }
    }

    /// <summary>
    /// A process node that has in/out parameters.
    /// </summary>
    /// <param name="runAsynchronousEventNode">The node being visited.</param>
    public override void Visit(RunAsynchronousEventNode runAsynchronousEventNode)
    {
      try
      {
        if (runAsynchronousEventNode.ProcessProperty == null)
        {
          return;
        }
        // First the inputs.
        foreach (KeyValuePair<IVariableDefinition, IExpression> entry in runAsynchronousEventNode.InputVariableAssignments.AsNullSafe()
          .Where(entry => Convert.ToString(entry.Value).IsNotEmpty()))
        {
          // Visit input values
          IVariableDefinition variableDefinition = entry.Key;
          this.FindLocalParameterExpressionUsage(runAsynchronousEventNode, variableDefinition);
        }
      }
      catch (Exception e)
      {
        ExceptionLogger.LogException(e, "visiting the [{0}]",
          runAsynchronousEventNode);
        throw;
      }
    }

    /// <summary>
    /// A web service that has input/output variables.
    /// </summary>
    /// <param name="runWebServiceNode">The node being visited.</param>
    public override void Visit(RunWebServiceNode runWebServiceNode)
    {
    }

    /// <summary>
    /// A process node that has in/out parameters.
    /// </summary>
    /// <param name="runExternalProcessNode">The node being visited.</param>
    public override void Visit(RunExternalProcessNode runExternalProcessNode)
    {
    }

    /// <summary>
    /// A process node that has in/out parameters.
    /// </summary>
    /// <param name="retrieveEventParametersNode">The node being visited.</param>
    public override void Visit(RetrieveEventParametersNode retrieveEventParametersNode)
    {
      try
      {
        if (retrieveEventParametersNode.ProcessProperty == null)
        {
          return;
        }

        // Only have outputs.
        Dictionary<IExpression, IVariableDefinition> retrieveParameterMappings = retrieveEventParametersNode.RetrieveParameterMappings();
        // The mapping runs from expression to variable, so the filter tests the key and the
        // variable to match is the value, the reverse of the input maps above.
        foreach (KeyValuePair<IExpression, IVariableDefinition> entry in retrieveParameterMappings.AsNullSafe()
          .Where(entry => Convert.ToString(entry.Key).IsNotEmpty()))
        {
          // Visit outputs.
          IVariableDefinition variableDefinition = entry.Value;
          this.FindLocalParameterExpressionUsage(retrieveEventParametersNode, variableDefinition);
        }
      }
      catch (Exception e)
      {
        ExceptionLogger.LogException(e, "visiting the [{0}]",
          retrieveEventParametersNode);
        throw;
      }
    }

    /// <summary>
    /// A process node that has in/out parameters.
    /// </summary>
    /// <param name="scheduleEventNode">The node being visited.</param>
    public override void Visit(ScheduleEventNode scheduleEventNode)
    {
      try
      {
        if (scheduleEventNode.ProcessProperty == null)
        {
          return;
        }
        // First the inputs.
        foreach (KeyValuePair<IVariableDefinition, IExpression> entry in scheduleEventNode.InputVariableAssignments.AsNullSafe()
          .Where(entry => Convert.ToString(entry.Value).IsNotEmpty()))
        {
          // Visit input values
          IVariableDefinition variableDefinition = entry.Key;
          this.FindLocalParameterExpressionUsage(scheduleEventNode, variableDefinition);
        }
      }
      catch (Exception e)
      {
        ExceptionLogger.LogException(e, "visiting the [{0}]",
          scheduleEventNode);
        throw;
      }
    }

    /// <summary>
    /// Add expression usage.
    /// </summary>
    /// <param name="node">The process node.</param>
    /// <param name="processDefinition">The process definition.</param>
    /// <param name="assignment">The assignment.</param>
    private void AddUsage(IProcessNode node, IProcessDefinition processDefinition, ParameterAssignmentItem assignment)
    {
      // The assignment name expression is matched by its string form and its data type, with the
      // location always counted as a process node.
      if (parameterUsageSearchCriterion.IsMatch(processDefinition,
        Convert.ToString(assignment.Name), // memberName
        assignment.Name.DataType, 
        UsageLocationType.ProcessNode,
        out UsageType usageType))
      {
        // Add a new found expression.
        this.processParameterUsages.Add(
          new ProcessParameterUsage(
            processDefinition, 
            assignment.Name, 
            new ProcessNodeUsageLocation(node), 
            usageType));
      }
    }

    /// <summary>
    /// Add usage of the process parameter found on a process execution node.
    /// Maps the process variables to the process parameters.
    /// This method is shared across multiple process nodes.
    /// </summary>
    /// <param name="processExecutionNode">The process execution node.</param>
    /// <param name="parameterDefinition">The local process parameter.</param>
    private void FindLocalParameterExpressionUsage(IProcessExecutionNode processExecutionNode, 
      IVariableDefinition parameterDefinition)
    {
      // Callers have already checked that ProcessProperty is non-null. The target definition comes
      // from the node, not from the process that contains it.
      IProcessDefinition processDefinition = processExecutionNode.ProcessProperty.ProcessDefinition;
      // Search criterion by default matches local parameters, so we can just pass member name and data type.
      if (this.parameterUsageSearchCriterion.IsMatch(processDefinition,
        parameterDefinition.MemberName, // memberName
        parameterDefinition.DataType, UsageLocationType.ProcessNode,
        out UsageType usageType))
      {
        // The ordered set drops a usage equal to one already added and keeps insertion order, so
        // results follow visiting order.
        this.processParameterUsages.Add(
          new ProcessParameterUsage(
            processDefinition,
            parameterDefinition, // Member Expression that we are looking for usage of.
            new ProcessNodeUsageLocation((IProcessNode)processExecutionNode),
            usageType));
      }
    }
  }
}
