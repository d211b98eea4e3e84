namespace Renravel.UI.View.ServiceProcess.SoapParameterEditor
{
    using MiriRa;
    using MiriRa.WebService;
    using MiriRa.TypeDefinition;
    using Renravel.UI.View.ServiceProcess.ParameterEditor;
    using MiriRa.VariableDefinition;
    using MiriRa.WebService.Interface;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// The members of <see cref="SoapParameterEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface ISoapParameterEditorViewModel : IParameterEditorViewModel<ISoapServiceProcessDefinition, SoapServiceProcessParameterCollection, SoapServiceProcessParameter>
    {

    }
}
