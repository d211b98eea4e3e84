using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the NotificationInstructionEditorViewModel view model.
    /// </summary>
    public interface INotificationInstructionEditorView : IView
    {
    }
}
