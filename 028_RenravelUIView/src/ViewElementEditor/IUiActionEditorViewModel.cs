/*
 * Declares the contract for editing one UI action of a view element. It exposes the action
 * definition with its instruction, description and pre/post processor tag, and eight typed input
 * definitions. Each of these inputs, like the tag, has its own Is...Open flag. A second area
 * builds static UI parameters: the New... properties hold the parameter being entered, with its
 * select-box options, and commands add, edit or delete parameters and options.
 */
using Renravel.Infrastructure.UserInterface;
using MiriRa.View;
using Prism.Commands;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Renravel.UI.View.ViewElementEditor
{
    public interface IUiActionEditorViewModel : IDataEditorViewModel
    {
        IViewElementDefinition ViewElementDefinition { get; set; }
        ViewElementUiActionDefinition UiActionDefinition { get; set; }
        /// <summary>
        /// InEditMode is settable, while the InAdd...Mode flags and IsNewStaticUiParameterSelectBox
        /// are get-only, so implementations work out those values themselves.
        /// </summary>
        bool InEditMode { get; set; }
        bool InAddOptionMode { get; }
        bool IsNewStaticUiParameterSelectBox { get; }
        string Instruction { get; set; }
        string PrePostProcessorTag { get; set; }
        string Description { get; set; }
        /// <summary>
        /// The eight input definitions here match the eight Is...InputOpen flags below one for one,
        /// by name.
        /// </summary>
        ViewElementUiActionInputDefinition ViewElementListInput { get; set; }
        ViewElementUiActionInputDefinition ViewElementInput { get; set; }
        ViewElementUiActionInputDefinition ElementNameListInput { get; set; }
        ViewElementUiActionInputDefinition ValueInput { get; set; }
        ViewElementUiActionInputDefinition FileInput { get; set; }
        ViewElementUiActionInputDefinition FilesInput { get; set; }
        ViewElementUiActionInputDefinition StaticUiParameterListInput { get; set; }
        ViewElementUiActionInputDefinition DynamicUiParameterListInput { get; set; }
        /// <summary>
        /// This flag is the only open flag whose value is a plain string property,
        /// PrePostProcessorTag, rather than an input definition.
        /// </summary>
        bool IsPrePostProcessorTagInputOpen { get; set; }
        bool IsViewElementListInputOpen { get; set; }
        bool IsViewElementInputOpen { get; set; }
        bool IsElementNameListInputOpen { get; set; }
        bool IsValueInputOpen { get; set; }
        bool IsFileInputOpen { get; set; }
        bool IsFilesInputOpen { get; set; }
        bool IsStaticUiParameterListInputOpen { get; set; }
        bool IsDynamicUiParameterListInputOpen { get; set; }

        /// <summary>
        /// These add commands take no argument; the NewStaticUiParameter... properties are where
        /// this contract exposes the values being entered.
        /// </summary>
        DelegateCommand AddStaticUiParameterCommand { get; }
        DelegateCommand AddOptionCommand { get; }

        DelegateCommand<ViewElementDisplayFieldOption> DeleteOptionCommand { get; }
        DelegateCommand<ViewElementUiActionStaticUiParameterInputDefinition> EditStaticUiParameterCommand { get; }
        DelegateCommand<ViewElementUiActionStaticUiParameterInputDefinition> DeleteStaticUiParameterCommand { get; }
        bool InAddStaticUiParameterMode { get; }
        string NewStaticUiParameterName { get; set; }
        string NewStaticUiParameterLabel { get; set; }
        string NewStaticUiParameterDescription { get; set; }
        /// <summary>
        /// The option display name and value are entered here, and the added options are held in
        /// Options.
        /// </summary>
        string NewStaticUiParameterOptionDisplayName { get; set; }
        string NewStaticUiParameterOptionValue { get; set; }
        ObservableCollection<ViewElementDisplayFieldOption> Options { get; }
        StaticUiParameterEditorType NewStaticUiParameterEditorType { get; set; }
        /// <summary>
        /// Lists the editor types that a new static UI parameter can be given through
        /// NewStaticUiParameterEditorType.
        /// </summary>
        IEnumerable<StaticUiParameterEditorType> EditorTypes { get; }
        ObservableCollection<ViewElementUiActionStaticUiParameterInputDefinition> StaticUiParameters { get; }
    }
}
