namespace Renravel.UI.View.ExternalProcessEditor.ExternalProcessParameterListEditor
{
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.ExternalService;
    using MiriRa.Entity;
    using MiriRa.DataTransfer;
    using Renravel.UI.View.ExternalProcessEditor.ExternalProcessParameterEditor;
    using Renravel.UI.View.ServiceProcess;
    using Renravel.UI.View.ServiceProcess.ParameterListEditor;
    using Renravel.Infrastructure;
    using MiriRa.VariableDefinition;
    using MiriRa.TypeDefinition;
    using MiriRa.WebService;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the external process parameter list editor
    /// </summary>
    public interface IExternalProcessParameterListEditorViewModel : IParameterListEditorViewModel<IExternalProcessDefinition>
    {

    }
}
