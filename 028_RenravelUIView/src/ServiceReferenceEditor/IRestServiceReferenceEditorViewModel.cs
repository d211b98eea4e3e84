/*
 * Specializes the service reference editor for REST references and exposes its WPF Dispatcher for
 * running work on the UI thread.
 */
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using System.Windows.Threading;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    public interface IRestServiceReferenceEditorViewModel 
        : IServiceReferenceEditorViewModel
    {
        Dispatcher Dispatcher { get; }
    }
}
