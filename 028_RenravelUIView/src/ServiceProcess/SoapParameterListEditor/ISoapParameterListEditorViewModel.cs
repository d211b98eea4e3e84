namespace Renravel.UI.View.ServiceProcess.SoapParameterListEditor
{
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa;
    using MiriRa.WebService;
    using MiriRa.TypeDefinition;
    using Renravel.UI.View.ServiceProcess.ParameterEditor;
    using Renravel.UI.View.ServiceProcess.ParameterListEditor;
    using Renravel.UI.View.ServiceProcess.SoapParameterEditor;
    using MiriRa.Entity;
    using MiriRa.DataTransfer;
    using MiriRa.VariableDefinition;
    using Renravel.Infrastructure;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the SOAP parameter list editor
    /// </summary>
    public interface ISoapParameterListEditorViewModel : IParameterListEditorViewModel<ISoapServiceProcessDefinition>
    {

    }
}
