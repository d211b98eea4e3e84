/*
 * Describes the rename of one service process as a refactoring task, holding the service process
 * definition with its old and new names. The constructor checks the definition and the new name
 * before storing anything. FindTargets searches the open model definitions for usages of the
 * stored definition through the shared usage finder. It then turns each found usage into a default
 * refactoring target, while DisplayName and Description label the task for the caller. Failures
 * during the search are logged with the old name and rethrown.
 */
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.WebService;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// One instance covers one service process rename; every field is set in the constructor.
    /// </summary>
    public class RenameServiceProcessRefactoringTask : RefactoringTask
    {
        private string _newServiceProcessName;
        private string _oldServiceProcessName;
        /// <summary>
        /// Readonly definition that the usage search criterion is built from.
        /// </summary>
        private readonly IServiceProcessDefinition _serviceProcessDefinition;

        #region Public Properties

        public override string DisplayName
        {
            get { return "Rename service process"; }
        }

        public override string Description
        {
            get 
            { 
                // Formatted from the current names on each read; Billing and Invoicing give
                // "Rename service process from Billing to Invoicing".
                return string.Format("Rename service process from {0} to {1}", OldServiceProcessName, NewServiceProcessName); 
            }
        }

        /// <summary>
        /// Gets the new process name
        /// </summary>
        public string NewServiceProcessName
        {
            get
            {
                return _newServiceProcessName;
            }
            // Private setter, so only this class can change the name, and only the constructor
            // does so.
            private set
            {
                _newServiceProcessName = value;
            }
        }
        
        /// <summary>
        /// Gets the old process name
        /// </summary>
        public string OldServiceProcessName
        {
            get
            {
                return _oldServiceProcessName;
            }
            private set
            {
                _oldServiceProcessName = value;
            }
        }

        #endregion Public Properties
        
        #region Constructors        

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serviceProcessDefinition">The service process definition</param>
        public RenameServiceProcessRefactoringTask([NotNull()] IServiceProcessDefinition serviceProcessDefinition,
                                                   [NotNull()] string oldServiceProcessName,
                                                   [NotNull()] string newServiceProcessName)
        {
            // Both guards run before any assignment, so a rejected argument leaves no partly built
            // task.
            Guard.NullArgument(serviceProcessDefinition, "serviceProcessDefinition");
            // The old name has no guard of its own and is stored as passed; it feeds only the
            // description and the log message.
            Guard.EmptyArgument(newServiceProcessName, "newServiceProcessName");


            _serviceProcessDefinition = serviceProcessDefinition;
            OldServiceProcessName = oldServiceProcessName;
            NewServiceProcessName = newServiceProcessName;
        }

        #endregion Constructors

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
                // The search is keyed on the service process definition, not on the old name, and
                // also receives the operating context and the session.
                IList<IFoundUsage> foundReferences = UsageFinderService.Current.FindServiceProcessUsages(new ServiceProcessUsageSearchCriterion(_serviceProcessDefinition),
                                                                                                          openModelDefinitions,
                                                                                                          operatingContext,
                                                                                                          refactoringSession);

                // The factory lambda wraps each found usage in a DefaultRefactoringTargetUsage.
                return CreateRefactoringTargets(foundReferences, foundUsage => new DefaultRefactoringTargetUsage(foundUsage));
            }
            catch (System.Exception ex)
            {
                // System.Exception is written out in full because this file has no using System
                // directive; the failure is logged with the old name and rethrown with its stack
                // trace kept.
                ExceptionLogger.LogException(ex, "finding targets for renaming service process [{0}]", OldServiceProcessName);
                throw;
            }
        }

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
            
        }
    }
}
