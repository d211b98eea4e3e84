/*
 * Declares the run event node editor view model contract on top of IProcessNodeViewModel. It
 * shares the event source, effective date, selected process property and input variable members
 * with the asynchronous and schedule event editors. It adds a RunEventType, a user variable, a
 * target variable and a view definition.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using Renravel.Common;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Common;
    using MiriRa.Entity;
    using MiriRa.Expression;
    using MiriRa.Process;
    using MiriRa.TypeDefinition;
    using MiriRa.View;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the run event node editor
    /// </summary>
    public interface IRunEventNodeEditorViewModel : IProcessNodeViewModel
    {
        string TargetVariable { get; set; }
        /// <summary>
        /// RunEventType is used as both the property name and its type, and AvailableEventTypes
        /// supplies EnumDescription items alongside it.
        /// </summary>
        RunEventType RunEventType { get; set; }
        ObservableCollection<ProcessEntityDefinitionProperty> ProcessProperties { get; }
        /// <summary>
        /// ViewDefinition is settable while ViewDefinitions is get-only, so a binding can pick an
        /// item but cannot swap the list.
        /// </summary>
        IViewDefinition ViewDefinition { get; set; }
        ObservableCollection<EnumDescription> AvailableEventTypes { get; }
        ObservableCollection<IViewDefinition> ViewDefinitions { get; }
        ProcessEntityDefinitionProperty SelectedProcessProperty { get; set; }
        string EffectiveDate { get; set; }
        string UserVariable { get; set; }
        string EventSourceId { get; set; }
        IExpression EventSourceVariable { get; set; }
        ObservableCollection<VariableAssignmentData> InputVariables { get; }
        bool IsExpanded { get; }
        bool AreInputVariablesAvailable { get; }
    }
}
