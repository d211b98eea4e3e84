/*
 * Declares the view element compatibility editor. It accepts its navigation parameters and tracks
 * the selected container element and property. It offers a select-all command for view elements
 * and a settable flag for whether all are selected.
 */
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Prism.Commands;

namespace Renravel.UI.View.ViewElementCompatibilityEditor
{
    public interface IViewElementCompatibilityEditorViewModel :
        IEditorViewModel,
        IAcceptsParameters<ViewElementCompatibilityEditorNavigationParameters>
    {
        bool AreAllViewElementsSelected { get; set; }

		DelegateCommand SelectAllViewElementsCommand { get; }
		ContainerElementViewItem SelectedContainerElementViewItem { get; set; }
		ContainerPropertyViewItem SelectedContainerPropertyViewItem { get; set; }
    }
}
