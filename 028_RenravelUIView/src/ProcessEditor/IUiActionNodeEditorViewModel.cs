namespace Renravel.UI.View.ProcessEditor
{
    using System;
    using System.Collections.Generic;

    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Process;
    using MiriRa.Project;
    using MiriRa.View;

    /// <summary>
    /// Defines the view model for the UI Action node editor
    /// </summary>
    public interface IUiActionNodeEditorViewModel : IProcessNodeViewModel
    {
        /// <summary>
        /// Gets or sets the current view element container for the selected UI action
        /// </summary>
        IViewElementContainerDefinition CurrentViewElementContainer { get; set; }

        /// <summary>
        /// Gets or sets the action for when the on property changed event fires
        /// </summary>
        Action OnPropertyChangedAction { get; set; }

        /// <summary>
        /// Gets or sets the underlying UI Action node
        /// </summary>
        UiActionNode UiActionNode { get; set; }

        /// <summary>
        /// Gets or sets the selected UI action
        /// </summary>
        ViewElementUiActionDefinition SelectedUiAction { get; set; }
        
        /// <summary>
        /// Gets or sets the selected library definition
        /// </summary>
        ILibraryDefinition LibraryDefinition { get; set; }

        /// <summary>
        /// Gets or sets the static ui action parameters for the selected UI Action
        /// </summary>
        Dictionary<string, UiActionNodeStaticUiParameterFieldNameExpression> StaticUiActionUiParameters { get; set; }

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
