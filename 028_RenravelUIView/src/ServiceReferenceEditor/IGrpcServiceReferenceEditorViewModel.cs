namespace Renravel.UI.View.ServiceReferenceEditor
{
    using Renravel.Common;
    using Renravel.Infrastructure;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa;
    using MiriRa.Events;
    using MiriRa.Project;
    using MiriRa.TypeDefinition;
    using MiriRa.WebService;
    using Renravel.UI.Common.UserControls;
    using System.ComponentModel;
    using Renravel.Common.Identifiers;
    using Renravel.UI.View.EntityEditor;

    /// <summary>
    /// Defines the view model for the gRPC service reference editor view
    /// </summary>
    public interface IGrpcServiceReferenceEditorViewModel : IServiceReferenceEditorViewModel
    {

    }
}
