namespace Renravel.UI.View.ServiceProcess.RestParameterEditor
{
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.VariableDefinition;
    using MiriRa.WebService;
    using Renravel.UI.Common;
    using Prism.Events;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>
    /// Defines the view model for the REST parameter editor
    /// </summary>
    public interface IRestParameterEditorViewModel : ParameterEditor.IParameterEditorViewModel<IRestServiceProcessDefinition, RestServiceProcessParameterCollection, RestServiceProcessParameter>
    {

    }
}
