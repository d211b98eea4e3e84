using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.Project;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace MiriRa.Refactoring
{

   /// <summary>
   //  The class for finding new delete targets
   /// </summary>
   public class RemoveProcessRefactoringTask : DestructiveRefactoringTask
   {
      /// <summary>
      /// Property slot on the owner that holds this process; stays null when the process has no
      /// owner, and then Process skips every process-definition target.
      /// </summary>
      private readonly ProcessEntityDefinitionProperty ancestorProperty;

      #region Properties

      /// <summary>
      /// Gets the description of the refactoring.
      /// </summary>
      public override string Description => $"Remove behavior {ProcessDefinition.Name} from owner {ProcessDefinition.Owner.Name}";

      /// <summary>
      /// Gets or sets a value indicating whether refactoring targets for modified models are allowed to be treated
      /// </summary>
      public override bool AllowDirtyModels => false;

      /// <summary>
      /// Gets the display name of the refactoring.
      /// </summary>
      public override string DisplayName => "Remove Behavior";

      /// <summary>
      /// Gets the process
      /// </summary>
      public IProcessDefinition ProcessDefinition { get; private set; }

      /// <summary>
      /// Gets the current project
      /// </summary>
      public IProjectDefinition CurrentProject => ProjectDefinition.Current;

      /// <summary>
      /// Gets a value indicating whether the owner of the process was merged from the owner of its base process
      /// </summary>
      private bool IsLibraryLinkedProject => ProcessDefinition.Owner is IExtendedEntityDefinition extendedEntityDefinition
                                          && ProcessDefinition.BaseProcessDefinition.Owner.Equals(extendedEntityDefinition.MergedFrom);
      #endregion

      #region Constructor

      /// <summary>
      /// Initializes a new instance of the <see cref="RemoveProcessRefactoringTask"/> class.
      /// </summary>
      /// <param name="processDefinition">The process definition.</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public RemoveProcessRefactoringTask(IProcessDefinition processDefinition)
      {
         ProcessDefinition = processDefinition;

         var owner = ProcessDefinition.Owner;
         if (owner != null)
         {
             // Matched by process definition, so the first slot on the owner that refers to this
             // process wins.
             ancestorProperty = owner.ProcessProperties.FirstOrDefault(property => Equals(property.ProcessDefinition, ProcessDefinition));
         }
      }

      #endregion

      #region Methods

      /// <summary>
      /// Finds the refactoring targets.
      /// </summary>
      /// <param name="openModelDefinitions">The open model definitions which are relevant for the refactoring.</param>
      /// <param name="operatingContext">The operation context.</param>
      /// <param name="refactoringSession">The refactoring session.</param>
      /// <returns>
      /// A list of refactoring targets.
      /// </returns>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public override IList<IRefactoringTargetUsage> FindTargets(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
      {
         try
         {
            var processUsageSearchCriterion = new ProcessUsageSearchCriterion(ProcessDefinition);
            var foundUsages = UsageFinderService.Current.FindProcessUsages(processUsageSearchCriterion, openModelDefinitions, operatingContext, refactoringSession);

            // Process-node usages that sit inside the ancestor property's own process are set
            // aside, so the process being removed is not listed as using itself.
            var foundServiceProcessUsages = foundUsages.Where(currentUsage => currentUsage.UsageLocation.LocationType == UsageLocationType.ProcessNode
                                                                              && currentUsage.UsageLocation.ModelDefinition.Equals(ancestorProperty.ProcessDefinition));
            // Except compares usages by their own equality, so only usages equal to a set-aside
            // one are dropped.
            var filteredUsages = foundUsages.Except(foundServiceProcessUsages).ToList();

            // Process-node usages are built as non-actionable, so they are listed but never
            // changed.
            return CreateRefactoringTargets(filteredUsages, usage => new RefactoringTargetUsage(usage, currentUsage => !(currentUsage.UsageLocation is ProcessNodeUsageLocation)));
         }
         catch (Exception ex)
         {
            // Logged with the process for context, then rethrown so the caller still sees the
            // failure.
            ExceptionLogger.LogException(ex, "finding refactoring targets for removing the process [{0}]", ProcessDefinition);
            throw;
         }
      }

      /// <summary>
      /// Performs the refactoring operation
      /// </summary>
      /// <param name="openModelDefinitions">The open model definitions which are relevant for the refactoring.</param>
      /// <param name="operatingContext">The operating context.</param>
      /// <param name="availableTargets">The currently available targets.</param>
      /// <param name="refactoringSession">The model definition refactoring session.</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      protected override void PerformRefactoring(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, List<IRefactoringTargetUsage> availableTargets, ModelDefinitionRefactoringSession refactoringSession) 
         => Process(availableTargets, operatingContext, refactoringSession);

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void Process(List<IRefactoringTargetUsage> foundUsages, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
      {
         // Collected into a set so the per-target Contains check below is a hash lookup.
         var allDescendants = ProcessDefinitionService.Current.FindDescendants(ProcessDefinition, operatingContext, true).ToHashSet();

         foreach (var targetUsage in foundUsages.Where(currentUsage => currentUsage.IsActionable()))
         {
            if (targetUsage.TargetModelDefinition.ModelType == ModelType.Process)
            {
               if (ancestorProperty != null)
               {
                  // Only process definitions can be re-based or removed, so other process-level
                  // targets are skipped.
                  if (!(targetUsage.TargetModelDefinition is IProcessDefinition candidateProcessDefinition))
                  {
                     continue;
                  }
                  // A local override that derives straight from the removed process must be
                  // re-based, otherwise it would point at a deleted base.
                  if (ancestorProperty.IsLocallyOverridden 
                      && Equals(candidateProcessDefinition.BaseProcessDefinition, ProcessDefinition))
                  {
                     var isRebased = false;
                     // When the owner was merged from the base process's owner, a re-base onto a
                     // library ancestor that overrides the same property is tried first.
                     if (IsLibraryLinkedProject && candidateProcessDefinition.Owner is IEntityDefinition candidateOwner)
                     {
                        var ancestorGraph = EntityDefinitionService.Current.FindAncestorGraph(candidateOwner).ToList();
                        // Extension libraries are searched before standard ones; the first
                        // ancestor found wins.
                        var foundAncestor = FindFirstAncestorForSameLibraryType(ancestorGraph, candidateProcessDefinition, LibraryType.Extension)
                                            ?? FindFirstAncestorForSameLibraryType(ancestorGraph, candidateProcessDefinition, LibraryType.Library);
                        if (foundAncestor != null)
                        {
                           // Only an ancestor with a property equal to the ancestor property is
                           // found, so First finds it.
                           candidateProcessDefinition.BaseProcessDefinition = foundAncestor.ProcessProperties.First(property => property.Equals(ancestorProperty)).ProcessDefinition;
                           isRebased = true;
                        }
                     }
                     if (!isRebased)
                     {
                        // Fallback: skip the removed level and inherit from the removed process's
                        // own base.
                        candidateProcessDefinition.BaseProcessDefinition = ProcessDefinition.BaseProcessDefinition;
                     }
                     // Inherited variables change with the new base, so they are refreshed before
                     // the model is saved.
                     candidateProcessDefinition.RefreshInheritedVariables();
                     refactoringSession.AddUpdateModelTarget(candidateProcessDefinition);
                  }
                  else if (ancestorProperty.IsLocallyOverridden && Equals(candidateProcessDefinition, ProcessDefinition))
                  {
                     // With a local override, only the process itself is removed and its
                     // descendants survive through re-basing.
                     refactoringSession.AddRemoveModelTarget(candidateProcessDefinition);
                  }
                  else if (!ancestorProperty.IsLocallyOverridden && allDescendants.Contains(candidateProcessDefinition))
                  {
                     // Without a local override, every descendant is removed along with the
                     // process.
                     refactoringSession.AddRemoveModelTarget(candidateProcessDefinition);
                  }
               }
            }
            else if (targetUsage.Usage.UsageLocation is ViewElementNodeUsageLocation viewElementNodeUsageLocation)
            {
               // The view element stays but loses its link to the removed process.
               viewElementNodeUsageLocation.Location.RemoveDependency(ProcessDefinition);
               refactoringSession.AddUpdateModelTarget(targetUsage.TargetModelDefinition);
            }
            else if (targetUsage.Usage.UsageLocation is EventDefinitionUsageLocation eventDefinitionUsageLocation
                     && targetUsage.TargetModelDefinition is IEntityDefinition entityDefinition)
            {
               // Matched against the current entity's event list, so an event already gone is
               // skipped without error.
               var foundEvent = entityDefinition.Events.FirstOrDefault(currentEvent => Equals(currentEvent, eventDefinitionUsageLocation.Location));
               if (foundEvent != null)
               {
                  entityDefinition.Events.RemoveEvent(foundEvent.Id);
                  refactoringSession.AddUpdateModelTarget(entityDefinition);

                  // Undo and redo processes belong to the removed event and are removed with it.
                  if (foundEvent.HasReversal)
                  {
                     refactoringSession.AddRemoveModelTarget(foundEvent.ReversalProcessDefinition);
                  }
                  if (foundEvent.HasRedo)
                  {
                     refactoringSession.AddRemoveModelTarget(foundEvent.RedoProcessDefinition);
                  }
               }
            }
         }
      }

      /// <summary>
      /// Skips the removed process's owner and the candidate's owner, so a process is never
      /// re-based onto itself or its removed base, and skips an ancestor without the property.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private IEntityDefinition FindFirstAncestorForSameLibraryType(IEnumerable<IEntityDefinition> graph, IProcessDefinition candidateProcessDefinition, LibraryType currentLibraryType)
         => graph.Where(ancestor => ancestor.LibraryDefinition.LibraryType == currentLibraryType)
                 .FirstOrDefault(ancestor => !ancestor.Equals(ProcessDefinition.Owner)
                                             && !ancestor.Equals(candidateProcessDefinition.Owner)
                                             && ancestor.ProcessProperties.FirstOrDefault(property => property.Equals(ancestorProperty))?.IsLocallyOverridden == true);

      #endregion
   }
}
