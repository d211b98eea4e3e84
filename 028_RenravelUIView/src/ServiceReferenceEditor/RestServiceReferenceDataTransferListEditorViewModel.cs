/*
 * Supplies the REST-specific behaviour for the list of data transfers in a service reference.
 * Adding a data transfer opens the REST data transfer editor, passing on unchanged the navigation
 * parameters the base class hands in.
 */
using System.Runtime.CompilerServices;

using Renravel.Infrastructure;
using Renravel.Infrastructure.Navigation;
using MiriRa.WebService;
using Renravel.UI.View.DataTransferEditor;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    public class RestServiceReferenceDataTransferListEditorViewModel : ServiceReferenceDataTransferListEditorViewModel<IRestServiceReferenceDefinition>, IRestServiceReferenceDataTransferListEditorViewModel
    {
        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RestServiceReferenceDataTransferListEditorViewModel(IServiceReferenceDataTransferListEditorView view)
            : base(view)
        {
        }

        #endregion Constructors

        #region Overridable methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void ExecuteAddDataTransferCommand(DataTransferEditorNavigationParameters dataTransferEditorNavigationParameters)
        {
            // Unlike the address editors, this opens in the primary workspace rather than a modal
            // window, and shows no wait cursor.
            NavigationService.Current.NavigateTo<DataTransferEditorNavigationParameters, IRestServiceReferenceDataTransferEditorViewModel>(RegionNames.PrimaryWorkSpace, dataTransferEditorNavigationParameters);
        }
        #endregion Overridable methods
    }
}
