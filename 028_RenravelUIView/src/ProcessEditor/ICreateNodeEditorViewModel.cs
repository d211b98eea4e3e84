/*
 * Declares the create node editor under nullable annotations, with a target variable, a type
 * definition with list and dynamic options, a dynamic type provider and a selectable data type,
 * plus read-only declarable types and properties.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using Renravel.Infrastructure.Composition;
    using MiriRa.Entity;
    using MiriRa.Expression;
    using MiriRa.Process;
    using MiriRa.TypeDefinition;
    using PropertyChanged;
    using ObjectExtensions = System.ObjectExtensions;

    /// <summary>
    /// Defines the view model for the create node editor
    /// </summary>
    public interface ICreateNodeEditorViewModel : IProcessNodeViewModel
    {
        string? TargetVariable { get; set; }
        ObservableCollection<ITypeDefinition> DeclarableDataTypes { get; }
        /// <summary>
        /// Marked nullable, so bindings and callers must handle the case where there is no
        /// collection at all, and ArePropertiesPresent sits next to it.
        /// </summary>
        ObservableCollection<PropertyViewItem>? Properties { get; }
        ITypeDefinition? TypeDefinition { get; set; }
        bool IsList { get; set; }
        bool IsDynamic { get; set; }
        string? DynamicTypeProvider { get; set; }
        ITypeDefinition? SelectedDataType { get; set; }
        bool ArePropertiesPresent { get; }
    }
}
