/*
 * Collects the usages of one process parameter inside a single process definition. Each node of
 * the process model is passed to a list of node visitors that gather usages as they go: one wraps
 * node expressions in a ParameterUsageExpressionVisitor, one is a node visitor built on the same
 * criterion, and a third expression visitor is added only for the searched process or its
 * descendants. Their results are merged without repeats. The process's own input/output variables
 * are then tested as definition-level usages, and any exception is logged with the criterion and
 * rethrown.
 */
namespace MiriRa.Refactoring;

using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Collection;
using Renravel.Common.Utility;
using MiriRa.Process;
using MiriRa.TypeDefinition;

/// <summary>
///   Finder of usages of a parameter within the definitions of processes
/// </summary>
public class ProcessDefinitionParameterUsageFinder
  : ModelDefinitionUsageFinder < IProcessDefinition >
{
  /// <summary>
  ///   The parameter usage search criterion
  /// </summary>
  private readonly ParameterUsageSearchCriterion searchCriterion;

  /// <summary>
  ///   Initializes a new instance of the <see cref = "ProcessDefinitionParameterUsageFinder" /> class.
  /// </summary>
  /// <param name = "parameterUsageSearchCriterion">The parameter usage search criterion.</param>
  public ProcessDefinitionParameterUsageFinder( ParameterUsageSearchCriterion parameterUsageSearchCriterion ) => searchCriterion = parameterUsageSearchCriterion;

  /// <summary>
  ///   Finds the usages of the parameter within the specified model definition.
  /// </summary>
  /// <param name = "modelDefinition">
  ///   The model definition to search in.
  /// </param>
  /// <returns>
  ///   A list of the found usages.
  /// </returns>
  /// <exception cref = "RenravelException"></exception>
  public override IList < IFoundUsage > FindUsages( IProcessDefinition modelDefinition )
  {
    try
    {
      Guard.NullArgument( modelDefinition ,
                          "modelDefinition" );
      // The model is fetched only after the null guard, so a null definition fails there and not
      // on this call.
      var processModel = modelDefinition.RetrieveProcessModel();
      var visitors = new List < IUsageFinderProcessNodeVisitor >
                     {
                       new ExpressionVisitingProcessNodeVisitor( ( expr , location ) => new ParameterUsageExpressionVisitor( expr ,
                                                                                                                              searchCriterion ,
                                                                                                                              location ) ) ,
                       new ProcessParameterUsageProcessNodeVisitor( searchCriterion )
                     };
      // Equals covers the searched process itself and DerivesFrom covers processes derived from
      // it; other processes never get this third visitor.
      if ( modelDefinition.Equals( searchCriterion.ProcessToFind ) ||
           modelDefinition.DerivesFrom( searchCriterion.ProcessToFind ) )
      {
        visitors.Add( new ExpressionVisitingProcessNodeVisitor( ( expr , location ) => new ParameterLocalUsageExpressionVisitor( expr ,
                                                                                                                                 modelDefinition ,
                                                                                                                                 searchCriterion ,
                                                                                                                                 location ) ) );
      }
      // OfType drops any model node that is not an IProcessNode, so only process nodes are
      // visited.
      foreach ( var processNode in processModel.Nodes.OfType<IProcessNode>() )
      {
        foreach ( var visitor in visitors )
        {
          processNode.Accept( visitor );
        }
      }
      // An ordered set keeps first-found order and drops a usage reported twice by different
      // visitors.
      var foundUsages = new OrderedHashSet < IFoundUsage >();
      // Results are read only after every node is visited, because each visitor adds to its own
      // collection across all nodes.
      foreach ( var visitor in visitors )
      {
        foundUsages.AddRange( visitor.FoundUsages );
      }
      foreach ( IVariableDefinition inputOutputVariable in modelDefinition.RetrieveInputOutputVariables() )
      {
        // At the ProcessDefinition location the criterion returns Self when this is the searched
        // process and the names match. A derived process returns Descendant only if its variable
        // with the searched identifier is overridden.
        if ( searchCriterion.IsMatch( modelDefinition ,
                                      inputOutputVariable.MemberName ,
                                      inputOutputVariable.DataType ,
                                      UsageLocationType.ProcessDefinition ,
                                      out UsageType usageType ) )
        {
          foundUsages.Add( new ProcessParameterUsage( modelDefinition ,
                                                      inputOutputVariable ,
                                                      new ProcessDefinitionUsageLocation( modelDefinition ) ,
                                                      usageType ) );
        }
      }
      return foundUsages.ToList();
    }
    catch ( Exception exception )
    {
      ExceptionLogger.LogException( exception ,
                                    "finding usages of parameter [{0}]" ,
                                    searchCriterion );
      // A bare throw rethrows the same exception with its stack trace.
      throw;
    }
  }
} 
