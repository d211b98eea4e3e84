/*
 * Declares the run external process node editor contract, combining IProcessNodeViewModel with
 * IVariableOriginatorNodeEditorViewModel. A reference definition and a process definition are each
 * chosen from a get-only observable collection. Input and output variables are exposed as
 * read-only sequences, each with an availability flag.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using MiriRa;
    using MiriRa.ExternalService;
    using MiriRa.Expression;
    using MiriRa.Process;
    using MiriRa.TypeDefinition;
    using MiriRa.VariableDefinition;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the run external process node editor
    /// </summary>
    public interface IRunExternalProcessNodeEditorViewModel : IProcessNodeViewModel, IVariableOriginatorNodeEditorViewModel
    {
        String TargetVariable { get; set; }
        ObservableCollection<IExternalProcessDefinition> ExternalProcesses { get; }
        ObservableCollection<IExternalReferenceDefinition> ExternalReferences { get; }
        IExternalReferenceDefinition ExternalReferenceDefinition { get; set; }
        IExternalProcessDefinition ExternalProcessDefinition { get; set; }
        /// <summary>
        /// InputVariables and OutputVariables are typed IEnumerable rather than
        /// ObservableCollection, as they are in the event editors. The interface therefore promises
        /// no collection change notifications for them, and neither sequence can be set through it.
        /// </summary>
        IEnumerable<VariableAssignmentData> InputVariables { get; }
        IEnumerable<VariableAssignmentData> OutputVariables { get; }
        Boolean AreInputVariablesAvailable { get; }
        Boolean AreOutputVariablesAvailable { get; }
    }
}
