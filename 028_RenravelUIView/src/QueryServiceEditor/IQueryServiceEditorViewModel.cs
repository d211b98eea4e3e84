/*
 * Declares the query service editor view model contract, combining the editor,
 * navigation-parameter, library-provider and project-provider roles with a tab selection handler.
 */
namespace Renravel.UI.View.QueryServiceEditor
{
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.Navigation;

    public interface IQueryServiceEditorViewModel : IEditorViewModel, IAcceptsParameters<QueryServiceEditorNavigationParameters>, ILibraryProviderViewModel, IProjectProviderViewModel
    {
        /// <summary>
        /// Called with the tab item that has just become selected in the query service editor's tab
        /// control.
        /// </summary>
        void HandleQueryServiceEditorTabControlOnSelectionChanged(ModelEditorTabItem selectedQueryServiceEditorTabItem);
    }
}
