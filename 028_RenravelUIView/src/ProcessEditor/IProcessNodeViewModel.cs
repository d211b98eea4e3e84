namespace Renravel.UI.View.ProcessEditor
{
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Process;
    using MiriRa.VariableDefinition;

    /// <summary>
    /// Defines the view model for an individual process node property values
    /// </summary>
    public interface IProcessNodeViewModel : IDataEditorViewModel
    {
        /// <summary>
        /// Gets the available variables for the target variable selection
        /// </summary>
        IVariableDefinitionCollection AvailableVariables { get; }

        /// <summary>
        /// Gets or sets the change monitor.
        /// </summary>
        ChangeMonitor ChangeMonitor { get; set; }

        /// <summary>
        /// Gets the diagram context.
        /// </summary>
        IProcessDiagramContext DiagramContext { get; }

        /// <summary>
        /// Gets or sets the underlying source node
        /// </summary>
        IProcessNode SourceNode { get; set; }
    }
}
