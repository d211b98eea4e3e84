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
    /// The members of <see cref="GrpcParameterListEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface IGrpcParameterListEditorViewModel : IParameterListEditorViewModel<IGrpcServiceProcessDefinition>
    {

    }
}
