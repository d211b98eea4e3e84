/*
 * Marks the view icon chooser dialog view as an IView; no members.
 */
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.Common.UserControls.ViewIconChooser
{
    public interface IViewIconChooserDialogView : IView
    {
    }
}
