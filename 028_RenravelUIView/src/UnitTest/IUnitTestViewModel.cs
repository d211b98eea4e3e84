/*
 * Declares the unit test view model, which supplies project context and handles the selected tab
 * of its tab control.
 */
using Renravel.Infrastructure.Composition;


namespace Renravel.UI.View.UnitTest
{
    public interface IUnitTestViewModel : 
        IViewModel,
        IProjectProviderViewModel
    {
        void HandleUnitTestTabControlOnSelectionChanged(ModelEditorTabItem selectedEntityEditorTabItem);
    }
}
