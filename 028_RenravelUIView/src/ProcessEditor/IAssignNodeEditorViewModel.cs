/*
 * Declares the assign node editor, which holds a list of PropertyViewItem assignments over an
 * AssignNode, with commands to add, edit and delete them and flags for add and edit modes.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System.Collections.ObjectModel;
    using MiriRa.Process;
    using Prism.Commands;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the assign node editor
    /// </summary>
    public interface IAssignNodeEditorViewModel : IProcessNodeViewModel
    {
        DelegateCommand AddUpdateAssignmentDataCommand { get; }
        /// <summary>
        /// This command and EditAssignmentCommand both take the PropertyViewItem they act on as
        /// their parameter.
        /// </summary>
        DelegateCommand<PropertyViewItem> DeleteAssignmentCommand { get; }
        DelegateCommand<PropertyViewItem> EditAssignmentCommand { get; }
        DelegateCommand AddButtonCommand { get; }
        AssignNode SourceNode { get; set; }
        ObservableCollection<PropertyViewItem> Assignments { get; }
        PropertyViewItem CurrentAssignment { get; }
        bool IsAddMode { get; }
        bool IsEditMode { get; }
        bool IsCurrentAssignmentAvailable { get; }
        /// <summary>
        /// Settable, unlike the get-only CurrentAssignment.
        /// </summary>
        PropertyViewItem OriginalAssignment { get; set; }
    }
}
