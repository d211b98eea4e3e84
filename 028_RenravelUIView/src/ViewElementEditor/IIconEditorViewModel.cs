/*
 * Declares a data editor for icons that reaches an options editor through a settable property.
 */
using Renravel.Infrastructure.UserInterface;

namespace Renravel.UI.View.ViewElementEditor
{
    public interface IIconEditorViewModel : IDataEditorViewModel
    {
        IOptionsEditorViewModel OptionsEditorViewModel { get; set; }
    }
}
