/*
 * View contract for the confirmation message box, adding no members to IView.
 */
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.Common.UserControls.MessageBox
{
    public interface IConfirmationMessageBoxView : IView
    {
    }
}
