/*
 * Declares the members a repeat node editor view model adds to IProcessNodeViewModel. All five
 * properties are settable, so a view can bind to each of them two-way.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Expression;
    using MiriRa.Process;
    using JetBrains.Annotations;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the repeat node editor
    /// </summary>
    public interface IRepeatNodeEditorViewModel : IProcessNodeViewModel
    {
        bool IsForEachLoop { get; set; }
        string ForLoopIteratorVariable { get; set; }
        string ForLoopEnumerationSource { get; set; }
        /// <summary>
        /// The while condition is a BooleanConditionData object, while the two for-loop properties
        /// above are plain strings.
        /// </summary>
        BooleanConditionData WhileCondition { get; set; }
        bool IsWhileLoopCollapsed { get; set; }
    }
}
