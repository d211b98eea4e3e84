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
    /// The members of <see cref="RestParameterListEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface IRestParameterListEditorViewModel : IParameterListEditorViewModel<IRestServiceProcessDefinition>
    {

    }
}
