namespace Renravel.UI.View.ServiceProcess.RestParameterListEditor
{
    using System;
    using Renravel.Infrastructure;
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Entity;
    using MiriRa.VariableDefinition;
    using MiriRa.TypeDefinition;
    using MiriRa.WebService;
    using Renravel.UI.Common.UserControls;
    using Renravel.UI.View.ServiceProcess.ParameterListEditor;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the REST parameter list editor
    /// </summary>
    public interface IRestParameterListEditorViewModel : IParameterListEditorViewModel<IRestServiceProcessDefinition>
    {

    }
}
