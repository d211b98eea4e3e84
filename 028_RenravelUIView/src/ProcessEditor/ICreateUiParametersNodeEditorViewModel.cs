/*
 * Declares the create UI parameters node editor, with a variable, a view element container and a
 * process property each picked from a list, and read-only parameters with an
 * AreParametersAvailable flag.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Entity;
    using MiriRa.Expression;
    using MiriRa.Process;
    using MiriRa.TypeDefinition;
    using MiriRa.View;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the create UI parameters node editor
    /// </summary>
    public interface ICreateUiParametersNodeEditorViewModel : IProcessNodeViewModel
    {
        string Variable { get; set; }
        ObservableCollection<IViewElementContainerDefinition> AvailableViewElementContainerDefinitions { get; }
        IViewElementContainerDefinition SelectedViewElementContainer { get; set; }
        /// <summary>
        /// Like AvailableViewElementContainerDefinitions, a get-only observable collection paired
        /// with a settable selection.
        /// </summary>
        ObservableCollection<ProcessEntityDefinitionProperty> ProcessProperties { get; }
        ProcessEntityDefinitionProperty ProcessProperty { get; set; }
        /// <summary>
        /// Can only be enumerated through this interface.
        /// </summary>
        IEnumerable<VariableAssignmentData> Parameters { get; }
        bool AreParametersAvailable { get; }
    }
}
