using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the ScheduleEventNodeEditorViewModel view model.
    /// </summary>
    public interface IScheduleEventNodeEditorView : IView
    {
    }
}
