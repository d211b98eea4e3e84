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
    /// Defines the view model for the SOAP parameter editor
    /// </summary>
    public interface ISoapParameterEditorViewModel : IParameterEditorViewModel<ISoapServiceProcessDefinition, SoapServiceProcessParameterCollection, SoapServiceProcessParameter>
    {

    }
}
