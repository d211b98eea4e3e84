/*
 * Declares the editor for one display field of a view element. It holds the field's name, label,
 * description, grouping, default value and editor type. It also keeps lists of value mappings and
 * options, each with add and delete commands and text inputs for a new entry. Get-only flags
 * report whether add modes are active and whether the editor is a select box or a view element
 * chooser.
 */
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Process;
using MiriRa.View;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Prism.Commands;

namespace Renravel.UI.View.ViewElementEditor
{
    public interface IDisplayFieldEditorViewModel : 
        IDataEditorViewModel
    {
        /// <summary>
        /// Add commands take no parameter, whereas delete commands receive the specific mapping or
        /// option.
        /// </summary>
        DelegateCommand AddMappingCommand { get; }
        DelegateCommand AddOptionCommand { get; }
        bool AffectsRender { get; set; }
        string DefaultValue { get; set; }
        DelegateCommand<ViewElementDisplayFieldValueBinding> DeleteMappingCommand { get; }
        DelegateCommand<ViewElementDisplayFieldOption> DeleteOptionCommand { get; }
        string Description { get; set; }
        string DescriptionOptions { get; set; }
        DisplayFieldEditorType EditorType { get; set; }
        IEnumerable<DisplayFieldEditorType> EditorTypes { get; }
        string FieldName { get; set; }
        string Grouping { get; set; }
        bool InAddMappingMode { get; }
        bool InAddOptionMode { get; }
        bool IsExplicit { get; set; }
        bool IsSelectBox { get; }
        bool IsViewElementChooser { get; }
        string Label { get; set; }
        bool Localize { get; set; }
        /// <summary>
        /// Mappings is settable and can be replaced wholesale, whereas Options is get-only, so its
        /// contents change only through the collection itself.
        /// </summary>
        ObservableCollection<ViewElementDisplayFieldValueBinding> Mappings { get; set; }
        string NewMappingPropertyPath { get; set; }
        string NewOptionDisplayName { get; set; }
        string NewOptionValue { get; set; }
        string NewPropertyBinding { get; set; }
        ObservableCollection<ViewElementDisplayFieldOption> Options { get; }
        /// <summary>
        /// ViewElement and ViewElementDefinition are two separate settable IViewElementDefinition
        /// properties; nothing here links them.
        /// </summary>
        IViewElementDefinition ViewElement { get; set; }
        IViewElementDefinition ViewElementDefinition { get; set; }
        ObservableCollection<IViewElementDefinition> ViewElementDefinitions { get; }
        ViewElementDisplayField ViewElementField { get; set; }
    }
}
