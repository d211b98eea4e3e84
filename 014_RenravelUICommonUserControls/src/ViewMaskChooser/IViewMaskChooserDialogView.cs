/*
 * Marks the view mask chooser dialog view as an IView; no members.
 */
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.Common.UserControls.ViewMaskChooser
{
    public interface IViewMaskChooserDialogView : IView
    {
    }
}
