namespace MiriRa.Refactoring;

using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.View;

/// <summary>
///   Finder of usages of a view within the definitions of entity events
/// </summary>
public class EntityDefinitionViewUsageFinder
  : ModelDefinitionUsageFinder < IEntityDefinition >
{
  /// <summary>
  ///   The view usage search criterion
  /// </summary>
  private readonly ViewUsageSearchCriterion searchCriterion;

  /// <inheritdoc />
  public override ModelType[] ModelTypes => new[]
                                            {
                                              ModelType.Entity
                                            };

  /// <summary>
  ///   Initializes a new instance of the <see cref = "EntityDefinitionViewUsageFinder" /> class.
  /// </summary>
  /// <param name = "viewUsageSearchCriterion">The view usage search criterion.</param>
  /// <exception cref = "RenravelException"></exception>
  public EntityDefinitionViewUsageFinder ( ViewUsageSearchCriterion viewUsageSearchCriterion )
  {
    // A null criterion is rejected early, so CheckView can use it without a check.
    Guard.NullArgument ( viewUsageSearchCriterion ,
                         nameof ( viewUsageSearchCriterion ) );
    searchCriterion = viewUsageSearchCriterion;
  }

  /// <summary>
  ///   Finds the usages of the view within the specified model definition.
  /// </summary>
  /// <param name = "modelDefinition">
  ///   The model definition to search in.
  /// </param>
  /// <returns>
  ///   A list of the found view usages.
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
          // Input and result views are checked separately, so one event using the same view for
          // both gives two usages.
          CheckView ( foundUsages ,
                      eventDefinition.InputView ,
                      modelDefinition ,
                      eventDefinition );
          CheckView ( foundUsages ,
                      eventDefinition.ResultView ,
                      modelDefinition ,
                      eventDefinition );
        }
      }
      return foundUsages;
    }
    catch ( Exception exception )
    {
      ExceptionLogger.LogException ( exception ,
                                    "finding view usages in [{0}]" ,
                                    modelDefinition );
      throw;
    }
  }

  /// <summary>
  /// Check the view for matches
  /// </summary>
  /// <param name="foundUsages">The list of found usages</param>
  /// <param name="view">The view to check</param>
  /// <param name="modelDefinition">The entity definition</param>
  /// <param name="eventDefinition">The event with the view</param>
  private void CheckView ( List < IFoundUsage > foundUsages ,
              IViewDefinition view ,
                         IEntityDefinition modelDefinition ,
                         EventDefinition eventDefinition )
  {
    // A missing input or result view is skipped, because the event may not define one.
    if ( ( view != null ) && searchCriterion.IsMatch ( view ,
                                                       UsageLocationType.EntityEvent ,
                                                       out UsageType usageType ) )
    {
      // The usage records the entity together with the event location, not the view, so it shows
      // where the view is referenced.
      foundUsages.Add ( new EntityViewUsage ( modelDefinition ,
                                              new EventDefinitionUsageLocation ( eventDefinition ) ,
                                              usageType ) );
    }
  }
}
