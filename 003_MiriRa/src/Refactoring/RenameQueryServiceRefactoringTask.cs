/*
 * Renames a query service as a refactoring task carried out in two phases. FindTargets searches
 * the open model definitions for usages of the stored query service definition and wraps each
 * found usage as a default target. PerformRefactoring then walks the chosen targets and keeps only
 * actionable ones whose model definition is itself a query service. It hands each of those usages
 * a fresh RenameQueryServiceUsageVisitor carrying the new name and the session. The old name
 * appears only in the description and log messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.QueryService;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Task object for one query service rename; its definition and names are fixed once the
    /// constructor has run.
    /// </summary>
    public class RenameQueryServiceRefactoringTask : RefactoringTask
    {
        /// <summary>
        /// Definition whose usages the search looks for; it is set only through the private setter.
        /// </summary>
        private IQueryServiceDefinition _queryServiceDefinition;
        private string _oldModelName;
        private string _newModelName;

        #region Properties 

        /// <summary>
        /// Gets the display name
        /// </summary>
        public override string DisplayName
        {
            // Fixed label for this kind of refactoring.
            get { return "Rename query service"; }
        }

        /// <summary>
        /// Gets the description
        /// </summary>
        public override string Description
        {
            get 
            { 
                // Composed from the current names on every read; old Orders and new OrderQuery
                // give "Rename query service from Orders to OrderQuery".
                return String.Format("Rename query service from {0} to {1}", OldModelName, NewModelName); 
            }
        }

        /// <summary>
        /// Gets the query service definition
        /// </summary>
        public IQueryServiceDefinition QueryServiceDefinition
        {
            get { return _queryServiceDefinition; }
            private set { _queryServiceDefinition = value; }
        }

        /// <summary>
        /// Gets the old model name
        /// </summary>
        public string OldModelName
        {
            get { return _oldModelName; }
            private set { _oldModelName = value; }
        }

        /// <summary>
        /// Gets the new model name
        /// </summary>
        public string NewModelName
        {
            get { return _newModelName; }
            private set { _newModelName = value; }
        }

        #endregion Properties
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="queryServiceDefinition"></param>
        /// <param name="oldModelName"></param>
        /// <param name="newModelName"></param>
        public RenameQueryServiceRefactoringTask(IQueryServiceDefinition queryServiceDefinition, string oldModelName, string newModelName)
        {
            // Assigns through the private setters in the order definition, old name, new name; the
            // values are stored as given.
            QueryServiceDefinition = queryServiceDefinition;
            OldModelName = oldModelName;
            NewModelName = newModelName;
        }

        #endregion Constructor
        #region Public Methods

        /// <summary>
        /// Finds the targets for the refactoring
        /// </summary>                
        /// <param name="openModelDefinitions"></param>
        /// <param name="operatingContext">The operating context</param>        
        /// <param name="refactoringSession"></param>
        /// <returns>The targets</returns>
        public override IList<IRefactoringTargetUsage> FindTargets(IList<IModelDefinition> openModelDefinitions,
                                                                   IOperatingContext operatingContext,
                                                                   ModelDefinitionRefactoringSession refactoringSession)
        {
            try
            {
                // The criterion wraps QueryServiceDefinition, so usages are matched by definition
                // rather than by the old name text.
                IList<IFoundUsage> foundReferences = UsageFinderService.Current.FindQueryServiceUsages(new QueryServiceUsageSearchCriterion(QueryServiceDefinition),
                                                                                            openModelDefinitions,
                                                                                            operatingContext,
                                                                                            refactoringSession);

                // Each found usage is turned into a DefaultRefactoringTargetUsage by the factory
                // passed to the inherited helper.
                return CreateRefactoringTargets(foundReferences, foundUsage => new DefaultRefactoringTargetUsage(foundUsage));
            }
            catch (Exception ex)
            {
                // Logs with the old name for context and rethrows with the original stack trace.
                ExceptionLogger.LogException(ex, "finding targets for renaming query service [{0}]", OldModelName);
                throw;
            }
        }

        #endregion Public Methods
        #region Private Methods

        /// <summary>
        /// Performs the refactoring
        /// </summary>
        /// <param name="openModelDefinitions">All open ModelDefinitions</param> 
        /// <param name="operatingContext">The operating context</param>
        /// <param name="availableTargets">The available targets</param>        
        /// <param name="refactoringSession"></param>
        protected override void PerformRefactoring(IList<IModelDefinition> openModelDefinitions,
                                                   IOperatingContext operatingContext,
                                                   List<IRefactoringTargetUsage> availableTargets,
                                                   ModelDefinitionRefactoringSession refactoringSession)
        {
            // Only the target list and the session are needed here; the open definitions and the
            // operating context are not used.
            RenameQueryServiceFunction(availableTargets, refactoringSession);
        }
        
        /// <summary>
        /// Rename query service
        /// </summary>
        /// <param name="availableTargets"></param>
        /// <param name="refactoringSession"></param>
        private void RenameQueryServiceFunction(List<IRefactoringTargetUsage> availableTargets, ModelDefinitionRefactoringSession refactoringSession)
        {
            // Where is evaluated lazily as the loop runs, so each target's IsActionable is checked
            // as it is reached, and targets returning false are skipped.
            foreach (var currentTargetUsage in availableTargets.Where(targetUsage => targetUsage.IsActionable()))
            {
                // Actionable targets that sit in a model definition of any other ModelType are
                // skipped as well.
                if (currentTargetUsage.TargetModelDefinition.ModelType == ModelType.QueryService)
                {
                    UpdateQueryService(currentTargetUsage, refactoringSession);
                }
            }
        }

        /// <summary>
        /// Update the query service
        /// </summary>
        /// <param name="currentTargetUsage"></param>
        /// <param name="refactoringSession"></param>
        private void UpdateQueryService(IRefactoringTargetUsage currentTargetUsage, ModelDefinitionRefactoringSession refactoringSession)
        {
            // A new visitor is created for every target, but all of them share the same new name
            // and session.
            var renameQueryServiceUsageVisitor = new RenameQueryServiceUsageVisitor(NewModelName, refactoringSession);

            // The usage's Accept method receives the visitor, so the usage itself drives which
            // visit takes place.
            currentTargetUsage.Usage.Accept(renameQueryServiceUsageVisitor);
        }

        #endregion Private Methods
    }
}
