namespace Renravel.UI.View.ServiceProcess.GrpcParameterListEditor
{
    using System;
    using Renravel.Infrastructure;
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Entity;
    using MiriRa.TypeDefinition;
    using MiriRa.VariableDefinition;
    using MiriRa.WebService;
    using Renravel.UI.Common.UserControls;
    using Renravel.UI.View.ServiceProcess.ParameterListEditor;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the gRPC parameter list editor
    /// </summary>
    public interface IGrpcParameterListEditorViewModel : IParameterListEditorViewModel<IGrpcServiceProcessDefinition>
    {

    }
}
