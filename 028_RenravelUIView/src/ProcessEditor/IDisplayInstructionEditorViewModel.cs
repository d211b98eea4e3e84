/*
 * Declares the display instruction editor, with instruction text and autocompletion choices,
 * selected target elements managed through add and delete commands, an add mode with the node to
 * add, and an opacity value.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Renravel.Common.Utility;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.View;
    using Prism.Commands;

    /// <summary>
    /// Defines the view model for the display instruction editor
    /// </summary>
    public interface IDisplayInstructionEditorViewModel : IPageInstructionEditorViewModel
    {
        DelegateCommand AddTargetElementCommand { get; set; }
        /// <summary>
        /// Takes the ViewDiagramNode to delete as its parameter.
        /// </summary>
        DelegateCommand<ViewDiagramNode> DeleteTargetElementCommand { get; set; }
        string InstructionText { get; set; }
        List<string> AutoCompleteInstructions { get; }
        string InstructionLabel { get; set; }
        /// <summary>
        /// Offers ViewElementDiagramNode items, while SelectedTargetElements and
        /// TargetViewElementToAdd use the ViewDiagramNode type.
        /// </summary>
        List<ViewElementDiagramNode> AvailableTargetElements { get; }
        ObservableCollection<ViewDiagramNode> SelectedTargetElements { get; }
        bool InAddMode { get; set; }
        ViewDiagramNode TargetViewElementToAdd { get; set; }
        bool ShowInstructionChooser { get; }
        bool ShowOpacityControl { get; }
        string Opacity { get; set; }
    }
}
