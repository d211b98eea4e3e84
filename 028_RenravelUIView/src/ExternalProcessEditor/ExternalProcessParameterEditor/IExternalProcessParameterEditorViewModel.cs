namespace Renravel.UI.View.ExternalProcessEditor.ExternalProcessParameterEditor
{
    using MiriRa.ExternalService;
    using Renravel.UI.View.ServiceProcess;
    using Renravel.UI.View.ServiceProcess.ParameterEditor;
    using MiriRa.VariableDefinition;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// The members of <see cref="ExternalProcessParameterEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface IExternalProcessParameterEditorViewModel : ServiceProcess.ParameterEditor.IParameterEditorViewModel<IExternalProcessDefinition, ExternalProcessParameterCollection, ExternalProcessParameter>
    {

    }
}
