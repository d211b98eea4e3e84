namespace Renravel.UI.View.ProcessEditor
{
    using System;

    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Process;
    using MiriRa.View;

    /// <summary>
    /// Defines the view model for the page instruction node editor 
    /// </summary>
    public interface IPageInstructionEditorViewModel : IDataEditorViewModel
    {
        /// <summary>
        /// Gets or sets the current view element being edited
        /// </summary>
        IViewElementContainerDefinition CurrentViewElementContainer { get; set; }

        /// <summary>
        /// Gets or sets the action to be executed when a property value has changed
        /// </summary>
        Action OnPropertyChangedAction { get; set; }

        /// <summary>
        /// Gets or sets the node
        /// </summary>
        PageInstructionNode PageInstructionNode { get; set; }

        /// <summary>
        /// Gets or sets the action to toggle the add mode
        /// </summary>
        Action<bool> ToggleAddModeAction { get; set; }

        /// <summary>
        /// Gets or sets the action to toggle the edit mode
        /// </summary>
        Action<bool> ToggleEditModeAction { get; set; }
    }
}
