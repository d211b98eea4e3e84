/*
 * Marks the view color chooser dialog view as an IView; no members.
 */
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.Common.UserControls.ViewColorChooser
{
    public interface IViewColorChooserDialogView : IView
    {
    }
}
