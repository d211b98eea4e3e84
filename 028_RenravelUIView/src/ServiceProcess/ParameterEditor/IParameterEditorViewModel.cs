/*
 * Declares the contract for a view model that edits one process parameter. It ties together the
 * model definition that supplies parameters, the variable type being edited and the wrapped
 * parameter item. Code holding only IParameterEditorViewModelBase does not see these three typed
 * members.
 */
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Process;
using MiriRa.VariableDefinition;
using MiriRa.WebService;
using MiriRa.WebService.Interface;
using System.Windows;

namespace Renravel.UI.View.ServiceProcess.ParameterEditor
{
    /// <summary>
    /// The type parameters are linked: the model definition must provide exactly
    /// TProcessParameterCollection and TProcessParameter, and the collection must hold
    /// TProcessParameter, so mismatched combinations fail to compile.
    /// </summary>
    public interface IParameterEditorViewModel<
        TModelDefinition,
        TProcessParameterCollection,
        TProcessParameter>
        : IParameterEditorViewModelBase
        where TModelDefinition : class, IParametersProviderModelDefinition<TProcessParameterCollection, TProcessParameter>
        where TProcessParameterCollection : class, IProcessParameterCollection<TProcessParameter>
        where TProcessParameter : class, IProcessParameter
    {
        TModelDefinition ModelDefinition { get; set; }

        MiriRa.VariableDefinition.VariableType VariableType { get; set; }

        ServiceParameterItem<TProcessParameter> ServiceParameterItem { get; set; }
    }
}
