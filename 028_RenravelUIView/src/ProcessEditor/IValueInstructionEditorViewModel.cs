/*
 * Declares the value instruction editor contract on top of IPageInstructionEditorViewModel. It
 * exposes get-only Show flags, label and text properties, chooser item lists, and a collection of
 * UiParameterEntry items edited through add, edit and delete commands. Unlike the node editors,
 * its commands and most of its lists are settable, so they can be replaced from outside.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using Renravel.Common.Collection;
    using Renravel.Common.Utility;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Entity;
    using MiriRa.Process;
    using MiriRa.View;
    using Prism.Commands;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Linq.Expressions;

    /// <summary>
    /// Defines the view model for the value instruction editor
    /// </summary>
    public interface IValueInstructionEditorViewModel : IPageInstructionEditorViewModel
    {
        /// <summary>
        /// The edit and delete commands receive the UiParameterEntry to act on, and the add command
        /// takes no parameter.
        /// </summary>
        DelegateCommand AddUiParameterCommand { get; set; }
        DelegateCommand<UiParameterEntry> EditUiParameterCommand { get; set; }
        DelegateCommand<UiParameterEntry> DeleteTargetElementCommand { get; set; }
        /// <summary>
        /// InAddMode and InEditMode are settable but InAddOrEditMode is get-only, so only the
        /// implementation can set InAddOrEditMode.
        /// </summary>
        bool InAddMode { get; set; }
        bool InEditMode { get; set; }
        bool InAddOrEditMode { get; }
        /// <summary>
        /// All the Show flags and IsValueEntryLocked are get-only: a view can read them to show or
        /// hide parts but cannot write them.
        /// </summary>
        bool ShowValueEntry { get; }
        bool ShowValueChooser { get; }
        bool ShowAdditionalPropertyValueChooser { get; }
        bool ShowTargetElementIdSuffixEntry { get; }
        bool ShowUiParametersBuilder { get; }
        bool ShowFilterBox { get; }
        bool ShowUiParametersOption { get; }
        bool ShowElementChooser { get; }
        bool IsValueEntryLocked { get; }
        ObservableCollection<UiParameterEntry> UiParameterCollection { get; set; }
        UiParameterEntry CurrentUiParameterEntry { get; set; }
        ViewDiagramNode CurrentUiParameterElement { get; set; }
        string CurrentUiParameterValue { get; set; }
        /// <summary>
        /// AvailableElements is a settable IEnumerable, while AvailableParameterElements is a
        /// get-only List. The List raises no change notifications of its own.
        /// </summary>
        IEnumerable<ViewDiagramNode> AvailableElements { get; set; }
        List<ViewDiagramNode> AvailableParameterElements { get; }
        List<string> AvailableFilterBoxItems { get; set; }
        List<string> AvailableValueChooserItems { get; set; }
        List<string> AdditionalPropertyValueChooserItems { get; set; }
        string AdditionalPropertyLabel { get; set; }
        string SelectedAdditionalPropertyValue { get; set; }
        string AdditionalPropertyName { get; set; }
        /// <summary>
        /// AllEvents is get-only, and SelectedEvent is a settable string that is not tied to
        /// AllEvents by type.
        /// </summary>
        List<string> AllEvents { get; }
        string UiParametersExpressionText { get; set; }
        string SelectedEvent { get; set; }
        string SelectedValue { get; set; }
        ViewDiagramNode SelectedElement { get; set; }
        string ValueText { get; set; }
        string ValueEntryLabel { get; set; }
        string ValueBoxLabel { get; set; }
        string TargetElementIdSuffixText { get; set; }
        string FilterBoxLabel { get; set; }
    }
}
