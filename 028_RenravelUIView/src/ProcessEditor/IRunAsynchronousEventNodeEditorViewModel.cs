/*
 * Declares the contract for the run asynchronous event node editor view model, extending
 * IProcessNodeViewModel. Its settable members carry the event source, effective date, priority and
 * chosen process property. The collections and the two flags are get-only, so a binding can change
 * a collection's contents but can never replace the collection.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using MiriRa.Entity;
    using MiriRa.Expression;
    using MiriRa.Process;
    using MiriRa.TypeDefinition;
    using Prism.Commands;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the run asynchronous event node editor
    /// </summary>
    public interface IRunAsynchronousEventNodeEditorViewModel : IProcessNodeViewModel
    {
        string EventSourceId { get; set; }
        /// <summary>
        /// The event source is held twice, as an id string and as an IExpression, and this
        /// interface does not tie the two together.
        /// </summary>
        IExpression EventSourceVariable { get; set; }
        ObservableCollection<ProcessEntityDefinitionProperty> ProcessProperties { get; }
        ProcessEntityDefinitionProperty SelectedProcessProperty { get; set; }
        /// <summary>
        /// EffectiveDate and ExecutionPriority are strings, not dates or numbers, so this type
        /// promises no parsing of them.
        /// </summary>
        string EffectiveDate { get; set; }
        string ExecutionPriority { get; set; }
        ObservableCollection<VariableAssignmentData> InputVariables { get; }
        bool IsExpanded { get; }
        bool AreInputVariablesAvailable { get; }
    }
}
