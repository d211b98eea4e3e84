/*
 * Declares a parameter list editor that is both a model-editor component bound to TModelDefinition
 * and a non-generic parameter list editor, adding the parameter types offered for selection.
 */
using Renravel.Infrastructure.Composition;
using MiriRa;
using MiriRa.Common;
using MiriRa.Process;
using MiriRa.VariableDefinition;
using MiriRa.WebService;
using MiriRa.WebService.Interface;
using Renravel.UI.Common.UserControls;
using System.Collections.ObjectModel;

namespace Renravel.UI.View.ServiceProcess.ParameterListEditor
{
    public interface IParameterListEditorViewModel<TModelDefinition>
        : IModelEditorComponentViewModel<TModelDefinition>,
        IParameterListEditorViewModelBase
        where TModelDefinition : class, IModelDefinition

    {
        /// <summary>
        /// ObservableCollection raises change notifications, so items added or removed here reach
        /// bound lists without the property being replaced.
        /// </summary>
        ObservableCollection<ParameterTypeItem> AvailableTypes { get; set; }
    }
}
