/*
 * Binds the generic service reference tag list editor to gRPC service reference definitions and
 * exposes it through the gRPC tag list interface that the gRPC editor navigates to.
 */
using Renravel.Infrastructure.Composition;
using Renravel.UI.Common.UserControls;
using Renravel.UI.View.EntityEditor;
using Renravel.Common.Identifiers;
using MiriRa.WebService;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    public class GrpcServiceReferenceTagListEditorViewModel
        : ServiceReferenceTagListEditorViewModel<IGrpcServiceReferenceDefinition>,
            IGrpcServiceReferenceTagListEditorViewModel
    {
        public GrpcServiceReferenceTagListEditorViewModel(ITagListEditorView view) : base(view)
        {
        }
    }
}
