namespace Renravel.UI.View.ServiceReferenceEditor
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Renravel.Infrastructure;
    using Renravel.Infrastructure.Navigation;
    using MiriRa.Refactoring;
    using MiriRa.WebService;
    using Renravel.UI.Common.UserControls.Refactoring;
    using Renravel.UI.View.Refactoring;
    using Renravel.UI.View.ServiceProcess;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the SOAP service process list editor
    /// </summary>
    public interface ISoapServiceProcessListEditorViewModel : IServiceReferenceProcessListEditorViewModel<ISoapServiceReferenceDefinition>
    {

    }
}
