namespace Renravel.UI.View.ServiceProcess.GrpcParameterEditor
{
    using Renravel.Infrastructure;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.VariableDefinition;
    using MiriRa.TypeDefinition;
    using MiriRa.WebService;
    using Renravel.UI.Common.UserControls;
    using Renravel.UI.View.ServiceProcess.ParameterEditor;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the gRPC parameter editor
    /// </summary>
    public interface IGrpcParameterEditorViewModel : IParameterEditorViewModel<IGrpcServiceProcessDefinition, GrpcServiceProcessParameterCollection, GrpcServiceProcessParameter>
    {

    }
}
