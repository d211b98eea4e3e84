/*
 * Declares the event data lookup node editor, a variable-originating process node editor with a UI
 * event variable, an IsAfter flag and a complex data type picked from a read-only list.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Renravel.Common.ServiceLocation;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Expression;
    using MiriRa.Process;
    using MiriRa.TypeDefinition;
    using Prism.Commands;
    using Prism.Regions;
    using CancelEventArgs = System.ComponentModel.CancelEventArgs;

    /// <summary>
    /// Defines the view model for the event data lookup node editor
    /// </summary>
    public interface IEventDataLookupNodeEditorViewModel : IProcessNodeViewModel, IVariableOriginatorNodeEditorViewModel
    {
        String UiEventVariable { get; set; }
        bool IsAfter { get; set; }
        ObservableCollection<IComplexTypeDefinition> DataTypes { get; }
        /// <summary>
        /// Has the same DataTypes and SelectedDataType shape as the data lookup node editor
        /// interface.
        /// </summary>
        IComplexTypeDefinition SelectedDataType { get; set; }
    }
}
