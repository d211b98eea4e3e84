namespace Renravel.UI.View.ServiceReferenceEditor
{
    using System.Runtime.CompilerServices;
    using Renravel.Infrastructure;
    using Renravel.Infrastructure.Navigation;
    using MiriRa.WebService;
    using Renravel.UI.View.DataTransferEditor;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the REST service reference data transfer list editor
    /// </summary>
    public interface IRestServiceReferenceDataTransferListEditorViewModel : IServiceReferenceDataTransferListEditorViewModel<IRestServiceReferenceDefinition>
    {

    }
}
