/*
 * Declares the test condition node editor contract: a named list of BooleanConditionData entries,
 * one current condition, and commands to add or update, edit and delete entries.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Renravel.Infrastructure.Composition;
    using MiriRa.Expression;
    using MiriRa.Process;
    using JetBrains.Annotations;
    using Prism.Commands;

    /// <summary>
    /// Defines the view model for the test condition node editor
    /// </summary>
    public interface ITestConditionNodeEditorViewModel : IProcessNodeViewModel
    {
        string Name { get; set; }
        ObservableCollection<BooleanConditionData> Conditions { get; set; }
        BooleanConditionData CurrentCondition { get; }
        /// <summary>
        /// IsAddMode, IsEditMode and IsCurrentConditionAvailable are get-only, so a view can read
        /// the mode but cannot set it.
        /// </summary>
        bool IsAddMode { get; }
        bool IsEditMode { get; }
        bool IsCollapsed { get; set; }
        bool IsCurrentConditionAvailable { get; }
        /// <summary>
        /// OriginalCondition is settable even though CurrentCondition is get-only.
        /// </summary>
        BooleanConditionData OriginalCondition { get; set; }
        DelegateCommand AddUpdateConditionDataCommand { get; }
        /// <summary>
        /// The delete and edit commands take the BooleanConditionData entry as their parameter,
        /// while the add/update and add-button commands take none.
        /// </summary>
        DelegateCommand<BooleanConditionData> DeleteConditionCommand { get; }
        DelegateCommand<BooleanConditionData> EditConditionCommand { get; }
        DelegateCommand AddButtonCommand { get; }
    }
}
