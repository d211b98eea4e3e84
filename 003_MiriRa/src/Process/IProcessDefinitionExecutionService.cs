using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Project;

namespace MiriRa.Process
{
    /// <summary>
    ///     Provides means to execute a given process definition in order to test process logic in a controlled context.
    /// </summary>
    public interface IProcessDefinitionExecutionService
    {
        #region Methods

        /// <summary>
        /// Runs the process inside the given project so its logic can be tested; debugPort names
        /// the port a debugger attaches to. Call PerformCleanup afterwards to free temporary files
        /// and the project dependency.
        /// </summary>
        ProcessExecutionResult ExecuteProcess(IProcessDefinition processDefinition, IProjectDefinition projectDefinition, int debugPort);

        /// <summary>
        ///     Performs a cleanup routine to ensure that all temporary files created and dependencies to an active project are
        ///     freed.
        /// </summary>
        void PerformCleanup();

        #endregion
    }
}
