/*
 * Declares the contract for a view-element editor component that keeps a list of display fields.
 * It offers a command to add a field and commands that edit or delete the field passed to them.
 */
using MiriRa.View;
using Renravel.UI.Common.UserControls.ViewElementEditorComponent;
using Prism.Commands;
using System.Collections.ObjectModel;

namespace Renravel.UI.View.ViewElementEditor
{
    public interface IDisplayFieldListEditorViewModel : IViewElementEditorComponentViewModel
    {
        DelegateCommand AddDisplayFieldCommand { get; set; }
        DelegateCommand<ViewElementDisplayField> DeleteDisplayFieldCommand { get; set; }
        DelegateCommand<ViewElementDisplayField> EditDisplayFieldCommand { get; set; }
        ObservableCollection<ViewElementDisplayField> Fields { get; set; }
    }
}
