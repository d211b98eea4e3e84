/*
 * Declares the list lookup node editor, a variable-originating process node editor over a
 * ListLookupNode, with a settable Source and a read-only item type definition and item variables.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using Renravel.Build;
    using MiriRa.Expression;
    using MiriRa.Process;
    using MiriRa.TypeDefinition;
    using Renravel.UI.Common.UserControls;
    using Prism.Commands;
    using Prism.Events;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the list lookup node editor
    /// </summary>
    public interface IListLookupNodeEditorViewModel : IProcessNodeViewModel, IVariableOriginatorNodeEditorViewModel
    {
        ListLookupNode SourceNode { get; set; }
        string Source { get; set; }
        ITypeDefinition SourceListItemTypeDefinition { get; }
        /// <summary>
        /// Can only be enumerated, unlike the observable variable list in the event lookup editor
        /// interface.
        /// </summary>
        IEnumerable<IVariableDefinition> SourceListItemVariables { get; }
    }
}
