namespace Renravel.UI.View.DataTransferEditor
{
    using System.Runtime.CompilerServices;
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the data transfer editor of an external reference
    /// </summary>
    public interface IExternalReferenceDataTransferEditorViewModel : IDataTransferEditorViewModel
    {

    }
}
