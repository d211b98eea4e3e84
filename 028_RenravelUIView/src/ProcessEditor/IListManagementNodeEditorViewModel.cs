/*
 * Declares the list management node editor, with a list action type picked from read-only
 * descriptions, a list modifier item, a destination list variable and a ShowListModifierItem flag.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using MiriRa.Expression;
    using MiriRa.Process;
    using MiriRa.TypeDefinition;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the list management node editor
    /// </summary>
    public interface IListManagementNodeEditorViewModel : IProcessNodeViewModel
    {
        /// <summary>
        /// Settable, while the collection of descriptions next to it is get-only.
        /// </summary>
        ListActionTypeDescription CurrentListActionType { get; set; }
        ObservableCollection<ListActionTypeDescription> ListActionTypeDescriptions { get; }
        string ListModifierItem { get; set; }
        string DestinationListVariable { get; set; }
        bool ShowListModifierItem { get; }
    }
}
