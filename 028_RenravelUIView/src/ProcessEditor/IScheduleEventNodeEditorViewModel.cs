/*
 * Declares the schedule event node editor contract on top of IProcessNodeViewModel. Its members
 * match the run asynchronous event editor's, except that UserVariable takes the place of
 * ExecutionPriority.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using Renravel.Common;
    using MiriRa.Entity;
    using MiriRa.Expression;
    using MiriRa.Process;
    using MiriRa.TypeDefinition;
    using Mindscape.WpfDiagramming;
    using Prism.Commands;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the schedule event node editor
    /// </summary>
    public interface IScheduleEventNodeEditorViewModel : IProcessNodeViewModel
    {
        string EventSourceId { get; set; }
        IExpression EventSourceVariable { get; set; }
        /// <summary>
        /// ProcessProperties is a get-only ObservableCollection: its contents can change and notify
        /// the view, but the instance cannot be replaced through this interface.
        /// </summary>
        ObservableCollection<ProcessEntityDefinitionProperty> ProcessProperties { get; }
        ProcessEntityDefinitionProperty SelectedProcessProperty { get; set; }
        string EffectiveDate { get; set; }
        string UserVariable { get; set; }
        ObservableCollection<VariableAssignmentData> InputVariables { get; }
        /// <summary>
        /// IsExpanded and AreInputVariablesAvailable are get-only, so a view can read them but
        /// never write them.
        /// </summary>
        bool IsExpanded { get; }
        bool AreInputVariablesAvailable { get; }
    }
}
