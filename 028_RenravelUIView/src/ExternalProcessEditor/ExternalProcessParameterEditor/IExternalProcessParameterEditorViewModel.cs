namespace Renravel.UI.View.ExternalProcessEditor.ExternalProcessParameterEditor
{
    using MiriRa.ExternalService;
    using Renravel.UI.View.ServiceProcess;
    using Renravel.UI.View.ServiceProcess.ParameterEditor;
    using MiriRa.VariableDefinition;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the external process parameter editor
    /// </summary>
    public interface IExternalProcessParameterEditorViewModel : ServiceProcess.ParameterEditor.IParameterEditorViewModel<IExternalProcessDefinition, ExternalProcessParameterCollection, ExternalProcessParameter>
    {

    }
}
