namespace Renravel.UI.View.ServiceReferenceEditor
{
    using System.Diagnostics;
    using Renravel.UI.View.EntityEditor;
    using MiriRa.WebService;
    using Renravel.Common.Events;
    using MiriRa.Events;
    using Renravel.UI.Common;
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.UserInterface;
    using Renravel.UI.Common.UserControls;
    using Renravel.Infrastructure;
    using Renravel.Common;
    using Renravel.Common.Identifiers;
    using MiriRa.Common;
    using MiriRa.Project;
    using MiriRa.TypeDefinition;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the SOAP service reference editor view
    /// </summary>
    public interface ISoapServiceReferenceEditorViewModel : IServiceReferenceEditorViewModel
    {

    }
}
