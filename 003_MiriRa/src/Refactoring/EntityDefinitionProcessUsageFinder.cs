namespace MiriRa.Refactoring;

using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Entity;
using MiriRa.Process;

/// <summary>
///   Finder of usages of a process within the definitions of entity events
/// </summary>
public class EntityDefinitionProcessUsageFinder
  : ModelDefinitionUsageFinder < IEntityDefinition >
{
  /// <summary>
  ///   The process usage search criterion
  /// </summary>
  private readonly ProcessUsageSearchCriterion searchCriterion;

  /// <inheritdoc />
  public override ModelType[] ModelTypes => new[]
                                            {
                                              ModelType.Entity
                                            };

  /// <summary>
  ///   Initializes a new instance of the <see cref = "EntityDefinitionProcessUsageFinder" /> class.
  /// </summary>
  /// <param name = "processUsageSearchCriterion">The process usage search criterion.</param>
  /// <exception cref = "RenravelException"></exception>
  public EntityDefinitionProcessUsageFinder ( ProcessUsageSearchCriterion processUsageSearchCriterion )
  {
    // A null criterion is rejected early, so FindUsages can use it without a check.
    Guard.NullArgument ( processUsageSearchCriterion ,
                         nameof ( processUsageSearchCriterion ) );
    searchCriterion = processUsageSearchCriterion;
  }

  /// <summary>
  ///   Finds the usages of the process within the specified model definition.
  /// </summary>
  /// <param name = "modelDefinition">
  ///   The model definition to search in.
  /// </param>
  /// <returns>
  ///   A list of the found process usages.
  /// </returns>
  /// <exception cref = "RenravelException"></exception>
  public override IList < IFoundUsage > FindUsages ( IEntityDefinition modelDefinition )
  {
    try
    {
      // An entity with no events returns an empty list, not null.
      var foundUsages = new List < IFoundUsage >();
      if ( modelDefinition.Events.IsNotEmpty () )
      {
        foreach ( EventDefinition eventDefinition in modelDefinition.Events )
        {
          // Each event's process is matched at the entity-event location, so the criterion can
          // tell these usages apart from process-diagram usages.
          if ( searchCriterion.IsMatch ( eventDefinition.ProcessProperty.ProcessDefinition ,
                                         UsageLocationType.EntityEvent ,
                                         out UsageType usageType ) )
          {
            // The usage points to the event, so a rename can find which event refers to the
            // process.
            foundUsages.Add ( new ProcessUsage ( eventDefinition.ProcessProperty.ProcessDefinition ,
                                                new EventDefinitionUsageLocation ( eventDefinition ) ,
                                                usageType ) );
          }
        }
      }
      // The list is not de-duplicated, so two events using the same process give two usages.
      return foundUsages;
    }
    catch ( Exception exception )
    {
      ExceptionLogger.LogException ( exception ,
                                     "finding process usages in [{0}]" ,
                                     modelDefinition );
      throw;
    }
  }
}
