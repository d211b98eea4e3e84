/*
 * Describes the rename of one process as a refactoring task. It keeps the process definition
 * together with the old and new names, and reports a display name and a description built from
 * those names. FindTargets asks the shared usage finder for every usage of the stored process
 * definition across the open model definitions. Each result is then wrapped as a default
 * refactoring target. Failures during the search are logged with the old name and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Process;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Refactoring to rename a process
    /// </summary>
    public class RenameProcessRefactoringTask : RefactoringTask
    {
        /// <summary>
        /// Backing fields are set once, by the constructor, through the private setters.
        /// </summary>
        private string _newProcessName;
        private string _oldProcessName;
        /// <summary>
        /// Definition whose usages are searched; the usage search criterion is built from it, not
        /// from the names.
        /// </summary>
        private readonly IProcessDefinition _processDefinition;

        #region Public Properties

        /// <summary>
        /// Fixed label for this kind of refactoring.
        /// </summary>
        public override string DisplayName
        {
            get { return "Rename process"; }
        }

        public override string Description
        {
            get 
            { 
                // Built on each read from the current names; with old name Order and new name
                // Invoice it reads "Rename process from Order to Invoice".
                return String.Format("Rename process from {0} to {1}", OldProcessName, NewProcessName); 
            }
        }

        /// <summary>
        /// Gets the new process name
        /// </summary>
        public string NewProcessName
        {
            get
            {
                return _newProcessName;
            }
            // Private setter: the name can only be assigned inside this class, and only the
            // constructor does so.
            private set
            {
                _newProcessName = value;
            }
        }
        
        /// <summary>
        /// Gets the old process name
        /// </summary>
        public string OldProcessName
        {
            get
            {
                return _oldProcessName;
            }
            private set
            {
                _oldProcessName = value;
            }
        }

        #endregion Public Properties
        
        #region Constructors        

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="processDefinition">The process definition</param>
        public RenameProcessRefactoringTask([NotNull()] IProcessDefinition processDefinition,
                                            [NotNull()] string oldProcessName,
                                            [NotNull()] string newProcessName)
        {
            // Both guards run before any field is assigned, so a rejected argument throws without
            // leaving a partly set up task.
            Guard.NullArgument(processDefinition, "processDefinition");
            // Only the new name goes through Guard.EmptyArgument; the old name is stored as passed
            // and feeds only the description and log messages.
            Guard.EmptyArgument(newProcessName, "newProcessName");


            _processDefinition = processDefinition;
            OldProcessName = oldProcessName;
            NewProcessName = newProcessName;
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
                // The criterion is built from the process definition, so matching depends on that
                // definition and not on the old name string; the open definitions, operating
                // context and session go to the finder as well.
                IList<IFoundUsage> foundReferences = UsageFinderService.Current.FindProcessUsages(new ProcessUsageSearchCriterion(_processDefinition),
                                                                                                  openModelDefinitions,
                                                                                                  operatingContext,
                                                                                                  refactoringSession);

                // The factory lambda turns each found usage into a DefaultRefactoringTargetUsage.
                return CreateRefactoringTargets(foundReferences, foundUsage => new DefaultRefactoringTargetUsage(foundUsage));
            }
            catch (Exception ex)
            {
                // The old name identifies the process in the log entry; plain throw keeps the
                // original stack trace.
                ExceptionLogger.LogException(ex, "finding targets for renaming process [{0}]", OldProcessName);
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
