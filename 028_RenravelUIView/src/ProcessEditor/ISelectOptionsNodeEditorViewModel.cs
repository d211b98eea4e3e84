/*
 * Declares the select options node editor contract, combining IProcessNodeViewModel with
 * IVariableOriginatorNodeEditorViewModel. The options are described by a source list string or a
 * data type picked from DataTypes, a display property, a value property picked from
 * ValueProperties, and a select field variable picked from AvailableSelectFieldVariables.
 * SourceNode is a settable SelectOptionsNode.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using Renravel.Common.Identifiers;
    using Renravel.DataManagement.Common;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Entity;
    using MiriRa.Expression;
    using MiriRa.Process;
    using MiriRa.TypeDefinition;
    using MiriRa.VariableDefinition;
    using MiriRa.View;
    using Prism.Commands;
    using Renravel.Dal.Interface;

    /// <summary>
    /// Defines the view model for the select options node editor
    /// </summary>
    public interface ISelectOptionsNodeEditorViewModel : IProcessNodeViewModel, IVariableOriginatorNodeEditorViewModel
    {
        IVariableDefinitionCollection DisplayPropertyVariables { get; }
        string SourceList { get; set; }
        /// <summary>
        /// EffectiveDataType and SourceListDataType are get-only while SelectedDataType is
        /// settable, so only SelectedDataType can be written by a binding. How the three relate is
        /// not fixed by this type.
        /// </summary>
        IComplexTypeDefinition EffectiveDataType { get; }
        bool IsListSource { get; set; }
        string DisplayProperty { get; set; }
        /// <summary>
        /// ValueProperty is a PropertyOption, while DisplayProperty is a plain string.
        /// </summary>
        PropertyOption ValueProperty { get; set; }
        ObservableCollection<IVariableDefinition> AvailableSelectFieldVariables { get; }
        IVariableDefinition SelectFieldVariable { get; set; }
        IComplexTypeDefinition SelectedDataType { get; set; }
        IComplexTypeDefinition SourceListDataType { get; }
        SelectOptionsNode SourceNode { get; set; }
        ObservableCollection<PropertyOption> ValueProperties { get; }
        ObservableCollection<IComplexTypeDefinition> DataTypes { get; }
    }
}
