/*
 * Declares the event lookup node editor, a process node editor that also originates variables,
 * with a settable Source next to a read-only type definition and variable list.
 */
namespace Renravel.UI.View.ProcessEditor.EventLookup
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using Renravel.Common.Utility;
    using MiriRa.Expression;
    using MiriRa.Process;
    using MiriRa.TypeDefinition;
    using Renravel.UI.Common;
    using Renravel.UI.Common.UserControls;
    using Prism.Regions;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the event lookup node editor
    /// </summary>
    public interface IEventLookupNodeEditorViewModel : IProcessNodeViewModel, IVariableOriginatorNodeEditorViewModel
    {
        string Source { get; set; }
        ITypeDefinition SourceTypeDefinition { get; }
        /// <summary>
        /// Get-only, so callers can change the collection's contents but cannot replace the
        /// collection through this interface.
        /// </summary>
        ObservableCollection<IVariableDefinition> SourceTypeVariables { get; }
    }
}
