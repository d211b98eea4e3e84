namespace Renravel.UI.View.DataTransferEditor
{
    using System.Runtime.CompilerServices;
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// The members of <see cref="ExternalReferenceDataTransferEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface IExternalReferenceDataTransferEditorViewModel : IDataTransferEditorViewModel
    {

    }
}
