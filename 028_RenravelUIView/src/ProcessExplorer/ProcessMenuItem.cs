using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Process;
using MiriRa.Project;
using Prism.Commands;

namespace Renravel.UI.View.ProcessExplorer
{
    /// <summary>
    /// Menu entry for choosing a process implementation, pairing a process definition with its
    /// hierarchy node and the shared selection command.
    /// </summary>
    public class ProcessMenuItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:ProcessMenuItem" />
        /// class.
        /// </summary>
        /// <param name="process">the process.</param>
        /// <param name="node">the process node.</param>
        /// <param name="selectImplementationCommand">The select implementation command.</param>
        public ProcessMenuItem(IProcessDefinition process, ProcessHierarchicalNode node, DelegateCommand<ProcessMenuItem> selectImplementationCommand)
        {
            this.ProcessDefinition = process;
            this.ProcessHierarchicalNode = node;
            this.SelectImplementationCommand = selectImplementationCommand;
        }

        /// <summary>Gets the select implementation command.</summary>
        /// <value>The select implementation command.</value>
        public DelegateCommand<ProcessMenuItem> SelectImplementationCommand { get; private set; }

        /// <summary>
        /// Gets or sets the process model.
        /// </summary>
        public IProcessDefinition ProcessDefinition { get; set; }

        public ProcessHierarchicalNode ProcessHierarchicalNode { get; set; }

        /// <summary>
        /// Read on every access, so a change of project type or owner shows up the next time the
        /// label is read; no change event is raised.
        /// </summary>
        public string ProcessLocation
        {
            get
            {
                // Application projects show the process namespace, and every other project kind
                // shows the owner's name, so Owner must be set outside applications.
                return ProjectDefinition.Current.ProjectType != ProjectType.Application
                    ? this.ProcessDefinition.Owner.Name
                    : $"{this.ProcessDefinition.Namespace}";
            }
        }
    }
}
