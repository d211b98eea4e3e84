/*
 * Declares the data lookup node editor, a variable-originating process node editor that picks a
 * complex type from a read-only list and holds a page number and a page size.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Expression;
    using MiriRa.Process;
    using MiriRa.TypeDefinition;
    using Prism.Commands;

    /// <summary>
    /// Defines the view model for the data lookup node editor
    /// </summary>
    public interface IDataLookupNodeEditorViewModel : IProcessNodeViewModel, IVariableOriginatorNodeEditorViewModel
    {
        ObservableCollection<IComplexTypeDefinition> DataTypes { get; }
        IComplexTypeDefinition SelectedDataType { get; set; }
        /// <summary>
        /// PageNumber and PageSize are held as strings, not as numbers.
        /// </summary>
        string PageNumber { get; set; }
        string PageSize { get; set; }
    }
}
